// Stand-in for Xamarin.Essentials: preferences kept in memory; the pickers wait for the host's or a test's answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>
        /// Preferences live only in this process's memory in this stub and are lost when it ends;
        /// Xamarin.Essentials persists them in the platform's storage.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int Get(string key, int defaultValue) => values.TryGetValue(key, out var value) ? (int)value : defaultValue;
        public static string Get(string key, string defaultValue) => values.TryGetValue(key, out var value) ? (string)value : defaultValue;
        public static void Set(string key, int value) => values[key] = value;
        public static void Set(string key, string value) => values[key] = value;
        public static void Remove(string key) => values.Remove(key);
    }

    public readonly struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform(nameof(Android));
        public static DevicePlatform iOS { get; } = new DevicePlatform(nameof(iOS));
        public static DevicePlatform macOS { get; } = new DevicePlatform(nameof(macOS));
        public static DevicePlatform Tizen { get; } = new DevicePlatform(nameof(Tizen));
        public static DevicePlatform UWP { get; } = new DevicePlatform(nameof(UWP));
    }

    public class FilePickerFileType
    {
        /// <summary>
        /// The file types are ignored in this stub, so no filter reaches the answer;
        /// Xamarin.Essentials keeps them for the picker.
        /// </summary>
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class MediaPickerOptions { }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
            => Question.Ask<IEnumerable<FileResult>>("Pick", options?.PickerTitle ?? "Pick files", null, new string[0], path => string.IsNullOrEmpty(path) ? null : new[] { new FileResult(path) });
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
            => Question.Ask("Pick", "Pick a photo", null, new string[0], path => string.IsNullOrEmpty(path) ? null : new FileResult(path));
    }
}
