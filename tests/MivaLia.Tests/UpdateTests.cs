/*
 * Tests the startup update flow. When 0_app_init holds a higher version than installed, Start
 * prompts. Answering yes either downloads the OTAURL file into Cache and hands it to the launcher,
 * or shows ErrorPage and logs the 404.
 */
using System;
using System.IO;
using Xunit;

namespace MivaLia.Tests
{
    public class UpdateTests : AppTest
    {
        [Fact]
        public void NewerVersionDownloadsUpdateAndHandsItToAndroid()
        {
            // A fixed seed gives arbitrary but repeatable content, and the final byte comparison
            // proves the download arrives intact.
            var bytes = new byte[3000];
            new Random(7).NextBytes(bytes);
            Directory.CreateDirectory(Path.Combine(Www, "mivalia", "update"));
            File.WriteAllBytes(Path.Combine(Www, "mivalia", "update", "MivaLia.apk"), bytes);
            // This must run before Start, because the version check happens at startup.
            Exec("UPDATE 0_app_init SET Version = '2.0.0.0', OTAURL = @p0", Common_Datas.UploadUrl + "update/MivaLia.apk");
            Start();
            Assert.Contains("업그레이드를 시작합니다.. 설치 버전 : 1.0.0.0  최신 버전 : 2.0.0.0", Output);
            string output = Run("answer yes");
            Assert.Contains("[Page] AutoUpdateView", output);
            // The reported size, 3000, must match the written file.
            Assert.Contains($"[Launcher] open {Path.Combine(Cache, "MivaLia.apk")} (3000 bytes)", output);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Cache, "MivaLia.apk")));
        }

        [Fact]
        public void MissingUpdateFileShowsErrorPage()
        {
            // No file is written at this URL, so the download returns 404.
            Exec("UPDATE 0_app_init SET Version = '2.0.0.0', OTAURL = @p0", Common_Datas.UploadUrl + "update/missing.apk");
            Start();
            string output = Run("answer yes", "screen");
            Assert.Contains("[Page] ErrorPage", output);
            Assert.Contains("404", output);
            Assert.DoesNotContain("[Launcher]", output);
            // The failure is also logged with the page name.
            AssertLogged("page LIKE '%AutoUpdateView%' AND message LIKE '%404%'");
        }
    }
}
