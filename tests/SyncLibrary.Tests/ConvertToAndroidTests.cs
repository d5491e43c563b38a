using SyncLibrary.Converter.ConvertTools;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SyncLibrary.Tests
{
    public class ConvertToAndroidTests
    {
        [Fact]
        public void OnlyFilesThePhoneCannotPlayAreConvertedAndTakeTheSourcesPlace()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // A stand-in ffmpeg: reports a 10 s input, half of it done, and writes the output (its last argument).
            string ffmpeg = Path.Combine(folder, "ffmpeg");
            // The script prints a 10 s duration and a time of 5 s, giving one progress value of 5
            // / 10 × 100 = 50. It writes to its last argument, so the output file exists
            // afterwards.
            File.WriteAllText(ffmpeg, "#!/bin/sh\necho 'Duration: 00:00:10.00' >&2\necho 'time=00:00:05.00' >&2\nfor a; do out=\"$a\"; done\necho converted > \"$out\"\n");
            // The script has to be executable before it can be started as a process, which ties
            // this test to a Unix shell.
            Process.Start("chmod", "+x " + ffmpeg).WaitForExit();
            string mp3 = Path.Combine(folder, "a.mp3");
            string m4a = Path.Combine(folder, "b.m4a");
            File.WriteAllText(mp3, "x");
            File.WriteAllText(m4a, "x");

            iTunesConvertToAndroid converter = iTunesConvertToAndroid.GetInstance(true);
            converter.FFmpegPath = ffmpeg;
            converter.needConvertFileList = new List<string> { mp3, m4a };
            List<double> progress = new List<double>();
            converter.ConvertProgressEvent += progress.Add;
            List<string> outPaths = converter.ConvertFile();

            // The mp3 stays as it is. The m4a is replaced in the list by its converted b.mp3.
            Assert.Equal(mp3, converter.needConvertFileList[0]);
            Assert.Equal("b.mp3", Path.GetFileName(converter.needConvertFileList[1]));
            Assert.Equal(converter.needConvertFileList, outPaths);
            Assert.Equal(new[] { 50.0 }, progress);
            // DeleteTempFile removes the converted outputs, which are not the sources.
            converter.DeleteTempFile();
            Assert.False(File.Exists(outPaths[1]));
        }
    }
}
