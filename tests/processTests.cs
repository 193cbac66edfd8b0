/*
 * Tests for the process class: the hash and length it reads from an existing file, the empty
 * values it keeps for a missing file, and when updateFlagNewItem marks a process as new.
 */
using System;
using System.IO;
using Process_Monitor;
using Xunit;

// settings is static, so these tests share one collection and do not run in parallel.
[Collection("settings")]
public class processTests
{
    [Fact]
    public void existingFileGetsHashLengthAndKey()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "abc");
        try
        {
            process item = new process(5, "app", path);

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", item.hash);
            Assert.Equal(3, item.len);
            // infoForDiff joins name, path, hash and length in that order, and infoForDiff_id adds
            // a space and the id.
            Assert.Equal("app" + path + item.hash + 3, item.infoForDiff);
            Assert.Equal(item.infoForDiff + " 5", item.infoForDiff_id);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void missingFileKeepsPathOnly()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
        process item = new process(5, "app", path);

        Assert.Equal(path, item.file);
        Assert.Equal("", item.hash);
        Assert.Equal(-1, item.len);
        // Without a file, hash and infoForDiff stay empty and len is -1, not 0.
        Assert.Equal("", item.infoForDiff);
    }

    [Fact]
    public void newWhileFirstSeenWithinDayDiffAndNotWhiteListed()
    {
        settings.dayDiff = 5;
        process item = new process(5, "app");

        // With dayDiff 5, a process first seen five days and one hour ago is still new, but one
        // seen six days ago is not.
        item.timeDetection = DateTime.Now.AddDays(-5).AddHours(-1);
        item.updateFlagNewItem();
        Assert.True(item.newItem);

        item.timeDetection = DateTime.Now.AddDays(-6);
        item.updateFlagNewItem();
        Assert.False(item.newItem);

        item.timeDetection = DateTime.Now;
        // After setSettings(true, false), even a process detected just now is not new.
        item.setSettings(true, false);
        item.updateFlagNewItem();
        Assert.False(item.newItem);
    }
}
