/*
 * Uploads a scene to the file service as another user would, then drives the program to type that
 * hash into the share tool and checks that the scene file is written to the user's Scenes folder.
 * Share posts the multipart form directly over HTTP and returns the hash from the reply. The
 * metadata part is a SceneMetadataXML serialized to XML, holding the scene name and a base64 PNG
 * thumbnail of a 2x2 texture.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using LanteMex.Anatomy;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Assets
{
    public class ShareHashTests
    {
        // Another user's file put on the file service as the program uploads it (file, name, thumbnail = the metadata,
        // file_type); returns the hash that user would share.
        private static async Task<string> Share(HostRun run, string name, string fileType, string file, string metadata)
        {
            // Hosts is a semicolon-separated list of name=address pairs. The form goes to the
            // address after '=' in the files-service entry.
            string host = run.Services.Hosts.Split(';').First(h => h.StartsWith("license.files-service.example=")).Split('=')[1];
            using HttpClient client = new HttpClient();
            using MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new ByteArrayContent(Encoding.UTF8.GetBytes(file)), "file", "file" },
                { new StringContent(name), "name" },
                { new ByteArrayContent(Encoding.UTF8.GetBytes(metadata)), "thumbnail", "thumbnail" },
                { new StringContent(fileType), "file_type" },
            };
            HttpResponseMessage reply = await client.PostAsync("http://" + host + "/api/medverse/files/bob@example.com", form);
            // The hash is read from data.unique_hash in the JSON reply. A reply without a data
            // object makes this throw.
            return (string)JObject.Parse(await reply.Content.ReadAsStringAsync())["data"]["unique_hash"];
        }

        [Fact]
        public async Task AHashTypedInTheShareToolDownloadsTheSharedScene()
        {
            await using HostRun run = await HostRun.Create(services: true);
            MemoryStream metadata = new MemoryStream();
            new XmlSerializer(typeof(SceneMetadataXML)).Serialize(metadata,
                new SceneMetadataXML { _SceneName = "Lesson", _Thumbnail = Convert.ToBase64String(new Texture2D(2, 2).EncodeToPNG()) });
            // The file body is a bare scene element, so the final check can compare the saved text
            // with it exactly.
            string hash = await Share(run, "Lesson", "anatomy_scene", "<SceneXML />", Encoding.UTF8.GetString(metadata.ToArray()));

            string screen = HostRun.Screen(run.Start("frames 400", "click LS26", "frames 300", "click MM0419", "frames 900", "click Tools", "frames 60",
                "click MM0476", "frames 30", "type MM0477 " + hash, "click (icon I0096)", "frames 300", "ui"));

            // After the share tool's submit button, the screen must show MM0480. The downloaded
            // file is checked separately below.
            Assert.Contains("\"MM0480\"", screen);
            Assert.Equal("<SceneXML />", File.ReadAllText(Path.Combine(run.DataDir, "persistent", "User", "Scenes", "Lesson")));
        }
    }
}
