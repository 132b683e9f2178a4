// Stand-in for Vuplex 3D WebView (Vuplex.WebView): no browser engine, pages are neither fetched nor drawn and no
// script runs. A view keeps its navigation history: LoadUrl, GoBack and GoForward raise UrlChanged on a later frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; }
        public EventArgs(T value) { Value = value; }
    }

    public class UrlChangedEventArgs : EventArgs
    {
        public string Url { get; }
        public UrlChangedEventArgs(string url) { Url = url; }
    }

    public interface IWebView
    {
        string Url { get; }
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        void LoadUrl(string url);
        void LoadHtml(string html);
        void GoBack();
        void GoForward();
        Task<bool> CanGoBack();
        Task<bool> CanGoForward();
        void PostMessage(string message);
        void SetDefaultBackgroundEnabled(bool enabled);
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        readonly TaskCompletionSource<bool> _initialized = new TaskCompletionSource<bool>();

        public bool Native2DModeEnabled;
        public IWebView WebView { get; private set; }

        public Task WaitUntilInitialized() => _initialized.Task;

        void Start()
        {
            WebView = new StandInWebView();
            _initialized.TrySetResult(true);
        }
    }

    sealed class StandInWebView : IWebView
    {
        readonly List<string> _history = new List<string>();
        int _index = -1;

        public string Url { get; private set; }
        public event EventHandler<UrlChangedEventArgs> UrlChanged;
        public event EventHandler<EventArgs<string>> MessageEmitted;

        public void LoadUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out _)) throw new ArgumentException("Not an absolute URL: " + url);
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url);
            Go(_history.Count - 1);
        }

        /// <summary>
        /// LoadHtml does nothing in this stub, whereas Vuplex loads the given HTML into the view;
        /// Url and the history stay as they were.
        /// </summary>
        public void LoadHtml(string html) { }

        public void GoBack()
        {
            if (_index > 0) Go(_index - 1);
        }

        public void GoForward()
        {
            if (_index < _history.Count - 1) Go(_index + 1);
        }

        public Task<bool> CanGoBack() => Task.FromResult(_index > 0);
        public Task<bool> CanGoForward() => Task.FromResult(_index < _history.Count - 1);
        /// <summary>
        /// PostMessage drops the message in this stub, whereas Vuplex passes it to the page's
        /// JavaScript; MessageEmitted is never raised here.
        /// </summary>
        public void PostMessage(string message) { }
        public void SetDefaultBackgroundEnabled(bool enabled) { }

        void Go(int index)
        {
            _index = index;
            var url = _history[index];
            UnityPlayer.Post(() =>
            {
                Url = url;
                UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
            });
        }
    }
}

namespace Vuplex.WebView.Internal
{
    public static class ThreadDispatcher
    {
        public static void RunOnMainThread(Action action) => UnityEngine.UnityPlayer.Post(action);
    }
}
