/*
 * Checks that TrustedSettings gives no RootServerUrl when its file is missing or its signature
 * does not verify.
 */
using System;
using System.IO;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
	public class TrustedSettingsTests
	{
		[Fact]
		public void NoSettingsFileGivesNoRootServerUrl()
		{
			// A new Guid names a path that does not exist, so no file is read.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");
			Assert.Null(new TrustedSettings(path, null).RootServerUrl);
		}

		[Fact]
		public void SettingsFileWithAWrongSignatureGivesNoRootServerUrl()
		{
			// Well-formed evidence whose signature does not match the built-in key.
			var path = Path.GetTempFileName();
			// The claims are complete and the expiration lies a year ahead, so the signature is
			// the only reason left for rejection.
			File.WriteAllText(path, "<evidence><contents>"
				+ "<claim type=\"evidence:org_id\">" + Guid.NewGuid() + "</claim>"
				+ "<claim type=\"evidence:issue_date\">" + DateTime.UtcNow.Ticks + "</claim>"
				+ "<claim type=\"evidence:signature_expiration_date\">" + DateTime.UtcNow.AddYears(1).Ticks + "</claim>"
				+ "<claim type=\"settings:root_server_url\">http://127.0.0.1:1/</claim>"
				+ "<signature>" + Convert.ToBase64String(new byte[256]) + "</signature>"
				+ "</contents></evidence>");
			try
			{
				Assert.Null(new TrustedSettings(path, null).RootServerUrl);
			}
			finally
			{
				// GetTempFileName creates the file, so it is removed even when the assertion
				// fails.
				File.Delete(path);
			}
		}
	}
}
