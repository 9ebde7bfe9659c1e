/*
 * Exercises the inventory calls on one connection and observes them only through the replies that
 * Sdk collects. Reports keeps the replies of one command whose payload is 12 bytes long, so
 * replies with other payload lengths are not counted as tags. WaitFor polls until enough reports
 * of continuous rounds have come, and AssertNothingMoreArrives checks that the fd's reply count
 * stays flat for 150 ms after a stop or a close.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace UHFReader.Tests
{
    public class InventoryTests
    {
        static Reply[] Reports(int fd, byte cmd)
        {
            return Sdk.Of(fd).Where(r => r.Cmd == cmd && r.Data.Length == 12).ToArray();
        }

        // Waits, at most five seconds, until at least count tag reports of cmd have come.
        static Reply[] WaitFor(int fd, byte cmd, int count)
        {
            SpinWait.SpinUntil(() => Reports(fd, cmd).Length >= count, 5000);
            Assert.True(Reports(fd, cmd).Length >= count);
            return Reports(fd, cmd);
        }

        static void AssertNothingMoreArrives(int fd)
        {
            int seen = Sdk.Of(fd).Length;
            Thread.Sleep(150);
            Assert.Equal(seen, Sdk.Of(fd).Length);
        }

        [Fact]
        public void InventoryOnceReportsEachTagOfEachReaderOnceBeforeItReturns()
        {
            int fd = Sdk.Open(1, 2);
            Assert.Equal(0, r101l_api.inventoryOnce(fd, 1));
            Assert.Equal(0, r101l_api.inventoryOnce(fd, 2));
            Reply[] tags = Reports(fd, 22);
            // Three tags per reader, listed in call order: this only holds if each inventoryOnce
            // delivered all its reports before returning.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2 }, tags.Select(r => r.CanId));
            // Six distinct payloads, so the two readers' tags all differ.
            Assert.Equal(6, tags.Select(r => Convert.ToHexString(r.Data)).Distinct().Count());
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void ContinuousRoundsEndOnInventoryStopOrCloseNetPort()
        {
            int fd = Sdk.Open(1, 2);
            // An interval of 20 for both ids lets six reports arrive well inside WaitFor's five
            // seconds.
            InvParam fast = new InvParam { Interval = 20 };
            r101l_api.setInvParam(fd, ref fast, 1);
            r101l_api.setInvParam(fd, ref fast, 2);
            Assert.Equal(0, r101l_api.inventoryStart(fd, 1));
            Reply[] two = WaitFor(fd, 23, 6);
            // Only id 1 was started, so every report so far must come from it.
            Assert.All(two, r => Assert.Equal(1, r.CanId));
            Assert.Equal(0, r101l_api.inventoryStop(fd, 1));
            // The newest reply must answer inventoryStop, so no round report came after it.
            Sdk.Last(fd, 24);
            AssertNothingMoreArrives(fd);

            r101l_api.inventoryStart(fd, 2);
            // The id 1 reports are counted too, so reaching 12 in total means id 2 has added
            // rounds of its own.
            WaitFor(fd, 23, 12);
            r101l_api.closeNetPort(fd);
            AssertNothingMoreArrives(fd);
        }

        [Fact]
        public void SelectedRoundsReportOnlyTagsWhoseEpcMatchesAtTheGivenBytes()
        {
            int fd = Sdk.Open(1, 2);
            r101l_api.inventoryOnce(fd, 2);
            // Index 1 is the second tag that id 2 reported in its single round.
            byte[] second = Reports(fd, 22)[1].Data;
            byte[] filter = new byte[12];
            // Only the last byte is taken from the chosen EPC. Every report is then expected to
            // equal that EPC, so this byte alone must single it out among id 2's tags.
            filter[11] = second[11];
            Assert.Equal(0, r101l_api.inventorySelectStart(fd, 12, filter, 11, 1, 2));
            Reply[] reports = WaitFor(fd, 27, 2);
            r101l_api.inventoryStop(fd, 2);
            Assert.All(reports, r => Assert.Equal(second, r.Data));
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void AutoModeRunsItsOwnRoundsInPlaceOfInventoryUntilTurnedOff()
        {
            int fd = Sdk.Open(4);
            tagReaderAutoParam fast = new tagReaderAutoParam { Interval = 20 };
            r101l_api.setAutoParam(fd, ref fast, 4);
            r101l_api.inventoryStart(fd, 4);
            Assert.Equal(0, r101l_api.turnOnAutoMode(fd, true, 4));
            // Counted before the auto rounds, so the equality below shows that the earlier
            // inventoryStart added no cmd 23 reports while auto mode ran.
            int inventoryReports = Reports(fd, 23).Length;
            WaitFor(fd, 17, 6);
            Assert.Equal(inventoryReports, Reports(fd, 23).Length);
            Assert.Equal(0, r101l_api.turnOnAutoMode(fd, false, 4));
            // Once auto mode is off, neither auto rounds nor the earlier inventory keep reporting.
            AssertNothingMoreArrives(fd);
            r101l_api.closeNetPort(fd);
        }
    }
}
