// Stand-in for AutoUpdater.NET's AutoUpdater (namespace AutoUpdaterDotNET), with only the members Lorvonex calls
// (MainWindow.CheckUpdates). Start(url) fetches the update description at the url in the background, compares its
// version with the running program's, and when it is newer offers the download; when the user accepts (or the update
// is mandatory and forced) it downloads the file into DownloadPath, starts it with the shell and closes the program.
// It says nothing when the server can't be reached, the description can't be read, or there is nothing newer.
// Update description, as AutoUpdater.NET reads it: XML <item><version>1.2.3.4</version><url>…</url><changelog>…</changelog>
// <mandatory>false</mandatory></item>; a JSON object with the same names is read as well.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    /// <summary>How an update is offered.</summary>
    public enum Mode
    {
        /// <summary>The user may decline the update.</summary>
        Normal,
        /// <summary>With Mandatory: the user is told, and the update is downloaded without a choice.</summary>
        Forced,
        /// <summary>With Mandatory: the update is downloaded straight away, without asking.</summary>
        ForcedDownload
    }

    public static class AutoUpdater
    {
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The update can't be declined (together with UpdateMode Forced or ForcedDownload).</summary>
        public static bool Mandatory = false;

        public static Mode UpdateMode = Mode.Normal;

        /// <summary>Whether "skip this version" is offered. This stand-in's question has no skip choice, so false is what it does either way.</summary>
        public static bool ShowSkipButton = true;

        /// <summary>Folder the update file is downloaded to; the temporary folder when empty.</summary>
        public static string DownloadPath;

        /// <summary>Checks for an update in the background; offers it on the calling window's thread when there is one.</summary>
        public static void Start(string appCast)
        {
            var dispatcher = Application.Current?.Dispatcher;
            Task.Run(async () =>
            {
                UpdateInfo info;
                try
                {
                    info = Parse(await httpClient.GetStringAsync(appCast));
                }
                catch (Exception)
                {
                    return;  // server not reachable or description unreadable: say nothing
                }
                Version installed = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
                if (info == null || info.Version <= installed || dispatcher == null) return;
                await dispatcher.InvokeAsync(() => Offer(info, installed)).Task.Unwrap();
            });
        }

        private class UpdateInfo
        {
            public Version Version;
            public string Url;
            public string ChangeLog;
            public bool Mandatory;
        }

        private static UpdateInfo Parse(string text)
        {
            string version, url, changelog, mandatory;
            text = text.Trim();
            if (text.StartsWith("{"))
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    string Get(string name)
                    {
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                                return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ToString();
                        return null;
                    }
                    version = Get("version"); url = Get("url"); changelog = Get("changelog"); mandatory = Get("mandatory");
                }
            }
            else
            {
                XElement item = XDocument.Parse(text).Root;
                if (item != null && item.Name.LocalName != "item") item = item.Element("item");
                if (item == null) return null;
                version = (string)item.Element("version"); url = (string)item.Element("url");
                changelog = (string)item.Element("changelog"); mandatory = (string)item.Element("mandatory");
            }
            if (!Version.TryParse(version?.Trim(), out Version v) || string.IsNullOrWhiteSpace(url)) return null;
            return new UpdateInfo { Version = v, Url = url.Trim(), ChangeLog = changelog, Mandatory = string.Equals(mandatory?.Trim(), "true", StringComparison.OrdinalIgnoreCase) };
        }

        private static async Task Offer(UpdateInfo info, Version installed)
        {
            bool forced = (Mandatory || info.Mandatory) && UpdateMode != Mode.Normal;
            string text = "A new version " + info.Version + " is available. You are using version " + installed + "."
                + (string.IsNullOrWhiteSpace(info.ChangeLog) ? "" : "\n\n" + info.ChangeLog);
            if (forced)
            {
                if (UpdateMode != Mode.ForcedDownload)
                    MessageBox.Show(text + "\n\nThis update is required and will be downloaded now.", "Update Available", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (MessageBox.Show(text + "\n\nDo you want to download and install it now?", "Update Available", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            string file;
            try
            {
                string folder = string.IsNullOrWhiteSpace(DownloadPath) ? Path.GetTempPath() : DownloadPath;
                Directory.CreateDirectory(folder);
                string name = Path.GetFileName(new Uri(info.Url).LocalPath);
                file = Path.Combine(folder, string.IsNullOrWhiteSpace(name) ? "update.exe" : name);
                using (Stream source = await httpClient.GetStreamAsync(info.Url))
                using (FileStream target = File.Create(file))
                {
                    await source.CopyToAsync(target);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The update could not be downloaded.\n" + ex.Message, "Update", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            Application.Current.Shutdown();
        }
    }
}
