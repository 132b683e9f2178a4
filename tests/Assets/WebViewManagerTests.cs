/*
 * Checks that favourite links survive from one WebViewManager to the next. AppManager is created
 * disabled and given a user path, and Open drains InitializeFeature synchronously. A second
 * manager then reads what the first saved.
 */
using System.Collections;
using System.Collections.Generic;
using LanteMex;
using UnityEngine;
using Xunit;

namespace Program.Tests.Assets
{
    public class WebViewManagerTests : PlayerTest
    {
        private static WebViewManager Open()
        {
            WebViewManager manager = new GameObject("WebViewManager").AddComponent<WebViewManager>();
            IEnumerator init = manager.InitializeFeature(parameters: new object[] { manager.transform });
            while (init.MoveNext()) { }
            return manager;
        }

        [Fact]
        public void FavouritesAreSavedOnEachChangeAndReadBackByTheNextBrowser()
        {
            AppManager app = new GameObject("AppManager").AddComponent<AppManager>();
            app.enabled = false;
            AppManager.Instance = app;
            app.InitializeUserPath("ann@example.com");

            WebViewManager first = Open();
            first.AddFavoriteLink("https://a.example/");
            first.AddFavoriteLink("https://b.example/");
            first.AddFavoriteLink("https://a.example/");
            first.RemoveFavoriteLink("https://a.example/");

            List<string> links = new List<string>();
            Open().IterateLinks((link, i) => links.Add(link));
            // Adding a, b, a and then removing a once leaves b followed by a. Adding keeps the
            // duplicate, and removal drops only the first occurrence.
            Assert.Equal(new[] { "https://b.example/", "https://a.example/" }, links);
        }
    }
}
