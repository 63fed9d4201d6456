/*
 * Runs the built MsGraphToken program as a child process through a wrapper script, picking the
 * user with SIGNIN_USER, and checks output lines, exit code and log for a normal sign-in, a forced
 * login and an empty user. Run returns the exit code, non-empty stdout lines and all of stderr.
 */
namespace Tests {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;
	using Xunit;

	// Runs the built program through stubs/signin/run, against the stand-in sign-in service.
	public class MsGraphTokenTests {
		static (int Code, string[] Output, string Log) Run(string user, params string[] args) {
			var root = AppContext.BaseDirectory;
			// Climbs parent directories from the build output until one holds the wrapper script.
			while (!File.Exists(Path.Combine(root, "stubs/signin/run")))
				root = Path.GetDirectoryName(root);
			var start = new ProcessStartInfo(Path.Combine(root, "stubs/signin/run")) {
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			// The script gets the command to run: dotnet, the program's dll, then the test's
			// arguments.
			start.ArgumentList.Add("dotnet");
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MsGraphToken.dll"));
			foreach (var arg in args)
				start.ArgumentList.Add(arg);
			start.Environment["SIGNIN_USER"] = user;
			using var process = Process.Start(start);
			// Both streams are read before waiting so the child cannot stall on a full pipe.
			var output = process.StandardOutput.ReadToEndAsync();
			var log = process.StandardError.ReadToEndAsync();
			// After a minute the whole process tree is killed and the test fails.
			if (!process.WaitForExit(60_000)) {
				process.Kill(true);
				Assert.Fail("MsGraphToken did not finish within a minute");
			}
			// RemoveEmptyEntries drops the empty piece after the final newline, so lengths count
			// only printed lines.
			return (process.ExitCode, output.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries), log.Result);
		}

		// The stand-in derives uid from the user name and utid from the tenant path.
		static string Guid(string name) =>
			System.Guid.ParseExact(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name)))[..32], "N").ToString();

		/// <summary>
		/// A sign-in prints exactly four lines, and ExpireTicks must lie between 1 and one hour of
		/// ticks.
		/// </summary>
		static void AssertSignedIn(string user, int code, string[] output) {
			Assert.Equal(0, code);
			Assert.Equal(4, output.Length);
			Assert.StartsWith("AccessToken:", output[0]);
			Assert.True(output[0].Length > "AccessToken:".Length);
			Assert.Equal("Id:" + Guid(user) + "." + Guid("common"), output[1]);
			Assert.Equal("Name:" + user, output[2]);
			Assert.StartsWith("ExpireTicks:", output[3]);
			Assert.InRange(long.Parse(output[3]["ExpireTicks:".Length..]), 1, TimeSpan.TicksPerHour);
		}

		[Fact]
		public void SignsInWhenNoAccountIsCached() {
			var (code, output, log) = Run("alice@example.com");
			AssertSignedIn("alice@example.com", code, output);
			Assert.DoesNotContain("prompt=login", log);
		}

		[Fact]
		public void ForceLoginPromptsForLogin() {
			var (code, output, log) = Run("bob@example.com", "forceLogin");
			AssertSignedIn("bob@example.com", code, output);
			Assert.Contains("prompt=login", log);
		}

		[Fact]
		public void CancelledSignInPrintsAbbruch() {
			// With an empty user only the single ABBRUCH line is printed, with exit code 255.
			var (code, output, _) = Run("");
			Assert.Equal(new[] { "ABBRUCH" }, output);
			Assert.Equal(255, code);
		}
	}
}
