/*
 * Saves settings to settings.ini in a scratch working directory, loads them back, and checks that
 * the saved values return and that an unknown key does not stop the load.
 */
using System;
using System.IO;
using Process_Monitor;
using Xunit;

[Collection("settings")]
public class settingsTests
{
    [Fact]
    public void savedSettingsLoadBackAndUnknownKeyIsIgnored()
    {
        // Save and load use a relative settings.ini, so the test moves to a fresh temp folder and
        // restores the old directory in finally.
        string oldDirectory = Environment.CurrentDirectory;
        string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(directory);
        Environment.CurrentDirectory = directory;
        try
        {
            settings.dayDiff = 7;
            settings.mode = "white_list_start_only";
            settings.notificationOfNewProcess = true;
            settings.saveSettingsInFile();
            // The extra line uses the key, tab, value layout, and loading it must leave the known
            // fields unchanged.
            File.AppendAllText("settings.ini", "unknownKey\t42" + Environment.NewLine);

            // The fields get different values here, so the assertions below pass only if the
            // values come back from the file.
            settings.dayDiff = 1;
            settings.mode = "black_list_stop_process";
            settings.notificationOfNewProcess = false;
            settings.loadSettingsFromFile();

            Assert.Equal(7, settings.dayDiff);
            Assert.Equal("white_list_start_only", settings.mode);
            Assert.True(settings.notificationOfNewProcess);
        }
        finally
        {
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(directory, true);
        }
    }
}
