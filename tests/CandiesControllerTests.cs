/*
 * Exercises CandiesController's licence handling: password decoding, the PC licence in the
 * registry, the numeric licence codec, the choice between PC and numerical-control dates, the
 * expired bit and the daily timing. Dates go in as whole days since 01/01/0001 (ticks divided by
 * TicksPerDay), and licences carry them as offsets from BASE_TIME. Several tests create and delete
 * the dummy file beside the program, and one writes under HKEY_LOCAL_MACHINE, so they share
 * machine state and clean it up in finally blocks.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Step.Model;
using Step.Utils;
using Xunit;

public class CandiesControllerTests
{
    const int BASE_TIME = 730119; //01/01/2000 in days
    /// <summary>
    /// As a day count minus BASE_TIME this gives 10958: the 30 years since 2000 plus 8 leap days.
    /// </summary>
    static readonly long Year2030 = new DateTime(2030, 1, 1).Ticks / TimeSpan.TicksPerDay;

    [Theory]
    [InlineData("AAAAAAAAAAAA")] //decodes to digits whose checksum is wrong
    [InlineData(null)]
    public void LincensePasswordDecode_RefusesAWrongPassword(string password)
    {
        // A refused password must still leave every out value empty, serial "" and the three
        // numbers zero, so callers need not reset them.
        Assert.False(CandiesController.LincensePasswordDecode(password, out var serial, out var numericSerial, out var command, out var parameter));
        Assert.Equal("", serial);
        Assert.Equal(0, numericSerial + command + parameter);
    }

    [Fact]
    public void PCLincense_RoundTripsThroughTheRegistry()
    {
        try
        {
            // Stores serial 1234 with the 2030 date in the "cil" value and reads it back. The test
            // needs rights to write under HKEY_LOCAL_MACHINE.
            CandiesController.SetPCLincense(1234, Year2030);
            Assert.NotNull(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CMS\ACTIVE", "cil", null));
            Assert.True(CandiesController.GetPCLincense(false, out _, out var serial, out var days));
            Assert.Equal(1234, serial);
            // The stored date comes back as days since 01/01/2000, here 10958.
            Assert.Equal(Year2030 - BASE_TIME, days);
        }
        finally
        {
            // Removes only the value and leaves the key, so the read below finds no licence and
            // reports serial 0.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CMS\ACTIVE", true)) key.DeleteValue("cil");
        }
        Assert.False(CandiesController.GetPCLincense(false, out _, out var noSerial, out _));
        Assert.Equal(0, noSerial);
    }

    [Theory]
    [InlineData(4321, false)]
    [InlineData(0x41423132, true)] //"AB12" packed in an int
    public void Lincense_CodecRoundTripsSerialAndDate(int serial, bool containsLetters)
    {
        // The licence comes back as a decimal string, hence long.Parse. The second case packs
        // letters into the serial and is decoded with containsLetters set.
        var lincense = CandiesController.SetLincenseFromData(serial, Year2030);
        Assert.True(CandiesController.GetDataFromLincense(long.Parse(lincense), containsLetters, out _, out var decodedSerial, out var days));
        Assert.Equal(serial, decodedSerial);
        Assert.Equal(Year2030 - BASE_TIME, days);
    }

    [Fact]
    public void Lincense_CodecRefusesAnEmptyLincenseAndKeepsNoDateBefore2000()
    {
        // A zero licence is refused. A date one day before 2000 round-trips as day 0 rather than
        // as a negative offset.
        Assert.False(CandiesController.GetDataFromLincense(0, false, out _, out _, out _));
        var lincense = CandiesController.SetLincenseFromData(4321, BASE_TIME - 1);
        Assert.True(CandiesController.GetDataFromLincense(long.Parse(lincense), false, out _, out _, out var days));
        Assert.Equal(0, days);
    }

    [Theory]
    [InlineData(true, true, 100, 100, 0, BASE_TIME + 100, false)]
    [InlineData(true, true, 100, 200, 0, BASE_TIME + 100, true)]
    [InlineData(true, true, 200, 100, 0, BASE_TIME + 100, true)]
    [InlineData(false, true, 100, 200, 0, BASE_TIME + 200, true)]
    [InlineData(true, false, 100, 200, 0, BASE_TIME + 100, true)]
    [InlineData(false, false, 100, 200, 0, BASE_TIME, true)] //no licence at all
    [InlineData(false, false, 100, 200, 5, 0, true)] //an invalid licence on the numerical control
    public void ElaborateLincense_TakesTheEarlierValidDate(bool pcValid, bool ncValid, long pcDays, long ncDays, long ncLincense, long expectedDay, bool expectedRewrite)
    {
        // Both valid with equal dates keeps the date with no rewrite. Differing dates take the
        // earlier one, 100, and ask for a rewrite. A single valid side supplies its own date. With
        // neither side valid, a zero licence falls back to BASE_TIME and a nonzero one gives day
        // 0, DateTime.MinValue.
        CandiesController.ElaborateLincense(pcValid, ncValid, pcDays, ncDays, 0, ncLincense, out var date, out var toRewrite);
        // Expected days are absolute, so BASE_TIME + 100 is 01/01/2000 plus 100 days.
        Assert.Equal(new DateTime(expectedDay * TimeSpan.TicksPerDay), date);
        Assert.Equal(expectedRewrite, toRewrite);
    }

    [Fact]
    public void ElaborateLincense_TrustsAnInvalidPCLincenseOnlyWhenTheDummyFileExists()
    {
        try
        {
            File.Delete(Constants.CANDY_DUMMYFILE_PATH);
            // With neither side valid and a nonzero fifth argument, the result depends only on the
            // dummy file. Without the file the date is DateTime.MinValue; with it, 01/01/2000.
            CandiesController.ElaborateLincense(false, false, 0, 0, 5, 0, out var date, out _);
            Assert.Equal(DateTime.MinValue, date);
            File.Create(Constants.CANDY_DUMMYFILE_PATH).Dispose();
            CandiesController.ElaborateLincense(false, false, 0, 0, 5, 0, out date, out _);
            Assert.Equal(new DateTime(2000, 1, 1), date);
        }
        finally { File.Delete(Constants.CANDY_DUMMYFILE_PATH); }
    }

    [Theory]
    [InlineData(-1, false, true, true)] //expired yesterday: set the bit
    [InlineData(-1, true, false, false)] //already marked expired
    [InlineData(30, true, true, false)] //valid again: clear the bit
    [InlineData(30, false, false, false)]
    public void ElaborateExpiredBit_FollowsTheDate(int daysFromNow, bool ncExpiredBit, bool expectedChange, bool expectedBit)
    {
        try
        {
            File.Delete(Constants.CANDY_DUMMYFILE_PATH);
            // The return value says whether the bit must change, and newBit is its new state. A
            // date already past sets the bit, a future date clears it, and a state that already
            // matches returns false. The dummy file is deleted first and must exist afterwards.
            Assert.Equal(expectedChange, CandiesController.ElaborateExpiredBit(DateTime.Now.AddDays(daysFromNow), ncExpiredBit, out var newBit));
            Assert.Equal(expectedBit, newBit);
            Assert.True(File.Exists(Constants.CANDY_DUMMYFILE_PATH));
        }
        finally { File.Delete(Constants.CANDY_DUMMYFILE_PATH); }
    }

    [Fact]
    public void ElaborateExpiredBit_KeepsAnUnlimitedLincenseValid()
    {
        try
        {
            // 01/01/2000 counts as unlimited: a set bit is cleared and a clear bit stays
            // unchanged.
            Assert.True(CandiesController.ElaborateExpiredBit(new DateTime(2000, 1, 1), true, out var newBit));
            Assert.False(newBit);
            Assert.False(CandiesController.ElaborateExpiredBit(new DateTime(2000, 1, 1), false, out newBit));
        }
        finally { File.Delete(Constants.CANDY_DUMMYFILE_PATH); }
    }

    [Fact]
    public void ElaborateExpiredBit_ExpiresWhenTheClockIsTurnedBack()
    {
        try
        {
            File.Create(Constants.CANDY_DUMMYFILE_PATH).Dispose();
            // A dummy-file write time 8 days ahead of now reads as a clock turned back, so even a
            // date 30 days away expires.
            File.SetLastWriteTime(Constants.CANDY_DUMMYFILE_PATH, DateTime.Now.AddDays(8));
            Assert.True(CandiesController.ElaborateExpiredBit(DateTime.Now.AddDays(30), false, out var newBit));
            Assert.True(newBit);
        }
        finally { File.Delete(Constants.CANDY_DUMMYFILE_PATH); }
    }

    [Fact]
    public void IsTimeToMangeCandies_WaitsForTheMorningAndARandomDelay()
    {
        var controller = typeof(CandiesController);
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        // Reads private static fields by reflection. The first call returns false either way.
        // Before 06:15 no delay is drawn; otherwise randomTime holds a value between 10 and 240.
        Assert.False(CandiesController.IsTimeToMangeCandies());
        var delay = (int)controller.GetField("randomTime", flags).GetValue(null);
        if (DateTime.Now.TimeOfDay < new TimeSpan(6, 15, 0))
        {
            Assert.Equal(0, delay);
            return;
        }
        Assert.InRange(delay, 10, 240);
        // Moving the start-plus-delay time a minute into the past makes the next call report that
        // it is time.
        controller.GetField("StartTimePlusDelay", flags).SetValue(null, DateTime.Now.AddMinutes(-1));
        Assert.True(CandiesController.IsTimeToMangeCandies());
    }

    [Theory]
    [InlineData("Q123W456E7", 1234, 0)]
    [InlineData("", 0, 0)] //no serial
    public void HeadsPasswordCheck_RefusesAWrongPassword(string password, int serial, int head)
    {
        // Neither a mismatched password nor an empty one with serial 0 is accepted.
        Assert.False(CandiesController.HeadsPasswordCheck(password, serial, head));
    }
}
