#!/usr/bin/env python3
# Stand-in for Microsoft's sign-in service: the authorize and token endpoints under
# /{tenant}/oauth2/v2.0/, served over HTTPS on 127.0.0.1 with a self-signed certificate made into
# the folder given as argument. Answers in the form_post response mode that MSAL asks for.
# Prints its port once it listens; logs each request to stderr.
import base64, hashlib, html, http.server, json, secrets, ssl, subprocess, sys, time, uuid
from urllib.parse import parse_qsl, urlsplit

codes = {}

def b64(data):
    return base64.urlsafe_b64encode(data).rstrip(b"=").decode()

def guid(name):
    return str(uuid.UUID(hashlib.sha256(name.encode()).hexdigest()[:32]))

class Handler(http.server.BaseHTTPRequestHandler):
    def reply(self, status, body, kind="text/html"):
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.end_headers()
        self.wfile.write(body.encode())

    def form(self, action, fields, rest):
        inputs = "".join(f'<input type="hidden" name="{k}" value="{html.escape(v)}">' for k, v in fields.items())
        self.reply(200, f'<form method="post" action="{html.escape(action)}">{inputs}{rest}</form>')

    def do_GET(self):
        url = urlsplit(self.path)
        if not url.path.endswith("/oauth2/v2.0/authorize"):
            return self.reply(404, "")
        self.form("authorize?" + url.query, {}, '<input name="username"><button>Sign in</button>')

    def do_POST(self):
        url = urlsplit(self.path)
        body = dict(parse_qsl(self.rfile.read(int(self.headers["Content-Length"])).decode(), True))
        if url.path.endswith("/oauth2/v2.0/authorize"):
            query = dict(parse_qsl(url.query))
            answer = {"error": "access_denied"}
            if body.get("username"):
                answer = {"code": secrets.token_urlsafe()}
                codes[answer["code"]] = (query["client_id"], query["redirect_uri"], query["scope"],
                                         query["code_challenge"], body["username"], url.path.split("/")[1])
            answer["state"] = query.get("state", "")
            return self.form(query["redirect_uri"], answer, "<script>document.forms[0].submit()</script>")
        if not url.path.endswith("/oauth2/v2.0/token"):
            return self.reply(404, "")
        client, redirect, scope, challenge, user, tenant = codes.pop(body.get("code"), (None,) * 6)
        verifier = b64(hashlib.sha256(body.get("code_verifier", "").encode()).digest())
        if (body.get("grant_type") != "authorization_code" or client != body.get("client_id")
                or redirect != body.get("redirect_uri") or challenge != verifier):
            return self.reply(400, '{"error":"invalid_grant"}', "application/json")
        uid, utid, now = guid(user), guid(tenant), int(time.time())
        claims = {"aud": client, "iss": f"https://{self.headers['Host']}/{utid}/v2.0", "tid": utid,
                  "oid": uid, "sub": uid, "preferred_username": user, "name": user,
                  "iat": now, "nbf": now, "exp": now + 3600}
        self.reply(200, json.dumps({
            "token_type": "Bearer", "scope": scope, "expires_in": 3600,
            "access_token": secrets.token_urlsafe(32), "refresh_token": secrets.token_urlsafe(32),
            "id_token": b64(b'{"alg":"none","typ":"JWT"}') + "." + b64(json.dumps(claims).encode()) + ".",
            "client_info": b64(json.dumps({"uid": uid, "utid": utid}).encode())}), "application/json")

folder = sys.argv[1]
subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=localhost",
                "-addext", "subjectAltName=DNS:localhost,IP:127.0.0.1", "-keyout", f"{folder}/key.pem",
                "-out", f"{folder}/cert.pem"], check=True, capture_output=True)
server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(f"{folder}/cert.pem", f"{folder}/key.pem")
server.socket = context.wrap_socket(server.socket, server_side=True)
print(server.server_address[1], flush=True)
server.serve_forever()
