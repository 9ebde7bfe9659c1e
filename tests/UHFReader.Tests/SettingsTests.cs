/*
 * Checks that reader settings made through the SDK come back in the replies of the matching get
 * calls. Each result is taken from the fd's newest reply, and the local Last also requires that
 * reply's error to be zero. Struct payloads are read back with MemoryMarshal.Read as the same
 * struct types that were set. Besides the plain round trips, the tests cover which id a call must
 * name after an address or CAN id change, the reset by setDefault and the refusal of a GPIO pin
 * out of range.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace UHFReader.Tests
{
    public class SettingsTests
    {
        static Reply Last(int fd, byte cmd)
        {
            Reply reply = Sdk.Last(fd, cmd);
            Assert.Equal(0, reply.Err);
            return reply;
        }

        [Fact]
        public void CanIdAndCanBaudRateReadBackAndTheNewIdIsReported()
        {
            int fd = Sdk.Open(5);
            Assert.Equal(0, r101l_api.setCanId(fd, 21, 5));
            Assert.Equal(0, r101l_api.setCanBaudRate(fd, 500000, 5));
            r101l_api.getCanId(fd, 5);
            Reply id = Last(fd, 4);
            // The getCanId reply already carries the new id 21 as its CanId, and its payload holds
            // the same id as a 4-byte int.
            Assert.Equal((21, 21), (id.CanId, BitConverter.ToInt32(id.Data)));
            r101l_api.getCanBaudRate(fd, 5);
            Assert.Equal(500000, BitConverter.ToInt32(Last(fd, 5).Data));
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void ReaderAnswersAtItsNewAddressWithItsNewBaudRate()
        {
            int fd = Sdk.Open(5);
            Assert.Equal(0, r101l_api.setAddress(fd, 12, 5));
            // Once the address is 12, a call naming id 5 returns -1, and the calls below must name
            // 12.
            Assert.Equal(-1, r101l_api.getReaderVersion(fd, 5));
            Assert.Equal(0, r101l_api.setBaudRate(fd, 9600, 12));
            r101l_api.getBasicParam(fd, 12);
            Reply reply = Last(fd, 11);
            // Unlike after setCanId above, the reply still carries CanId 5, the id the connection
            // was opened with.
            Assert.Equal(5, reply.CanId);
            Assert.Equal(9600, MemoryMarshal.Read<tagReaderBasicParam>(reply.Data).BaudRate);
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void BasicBlockReportsValuesSetOneAtATimeOrAsABlockUntilSetDefault()
        {
            int fd = Sdk.Open(3);
            r101l_api.getBasicParam(fd, 3);
            // The starting values are captured first, so later checks compare against whatever
            // this reader starts with instead of fixed numbers.
            tagReaderBasicParam defaults = MemoryMarshal.Read<tagReaderBasicParam>(Last(fd, 11).Data);

            r101l_api.setPower(fd, 17, 3);
            r101l_api.setRegion(fd, 4, 3);
            r101l_api.setFrequency(fd, 9, 3);
            r101l_api.setWorkMode(fd, 2, 3);
            r101l_api.getBasicParam(fd, 3);
            tagReaderBasicParam set = MemoryMarshal.Read<tagReaderBasicParam>(Last(fd, 11).Data);
            // Each single setter changes only its own field, and BaudRate keeps its starting
            // value.
            Assert.Equal((defaults.BaudRate, 17, 4, 9, 2), (set.BaudRate, set.Power, set.Region, set.Frequency, set.WorkMode));

            tagReaderBasicParam block = new tagReaderBasicParam { BaudRate = 38400, Power = 25, Region = 2, Frequency = 5, WorkMode = 1 };
            Assert.Equal(0, r101l_api.setBasicParam(fd, ref block, 3));
            r101l_api.getBasicParam(fd, 3);
            // setBasicParam replaces all five fields at once, BaudRate included.
            Assert.Equal(block, MemoryMarshal.Read<tagReaderBasicParam>(Last(fd, 11).Data));

            Assert.Equal(0, r101l_api.setDefault(fd, 3));
            r101l_api.getBasicParam(fd, 3);
            // setDefault brings back exactly the values read at the start.
            Assert.Equal(defaults, MemoryMarshal.Read<tagReaderBasicParam>(Last(fd, 11).Data));
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void AutoAndInventoryParametersReadBackWhatWasSet()
        {
            int fd = Sdk.Open(3);
            tagReaderAutoParam auto = new tagReaderAutoParam { Interval = 250 };
            InvParam inv = new InvParam { Interval = 40 };
            Assert.Equal(0, r101l_api.setAutoParam(fd, ref auto, 3));
            Assert.Equal(0, r101l_api.setInvParam(fd, ref inv, 3));
            r101l_api.getAutoParam(fd, 3);
            Assert.Equal(250, MemoryMarshal.Read<tagReaderAutoParam>(Last(fd, 13).Data).Interval);
            r101l_api.getInvParam(fd, 3);
            Assert.Equal(40, MemoryMarshal.Read<InvParam>(Last(fd, 18).Data).Interval);
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void GpioLevelReadsBackForItsPinAndAPinOutOfRangeIsRefused()
        {
            int fd = Sdk.Open(3);
            gpioinfo_s high = new gpioinfo_s { Pin = 2, Level = 1 };
            Assert.Equal(0, r101l_api.setGpio(fd, ref high, 3));
            gpioinfo_s pin2 = new gpioinfo_s { Pin = 2 };
            // pin1's Level starts at 7, so reading 0 afterwards shows that getGpio wrote into the
            // struct passed by ref.
            gpioinfo_s pin1 = new gpioinfo_s { Pin = 1, Level = 7 };
            r101l_api.getGpio(fd, ref pin2, 3);
            // The reply payload is the whole pin and level pair that was set.
            Assert.Equal(high, MemoryMarshal.Read<gpioinfo_s>(Last(fd, 20).Data));
            r101l_api.getGpio(fd, ref pin1, 3);
            // getGpio also fills Level in its ref argument: pin 2 reads 1 as set, and pin 1, never
            // set here, reads 0.
            Assert.Equal((1, 0), (pin2.Level, pin1.Level));

            gpioinfo_s bad = new gpioinfo_s { Pin = 4, Level = 1 };
            r101l_api.setGpio(fd, ref bad, 3);
            // Pin 4 is refused through error 4 in the reply; the return value is not checked.
            Assert.Equal(4, Sdk.Last(fd, 21).Err);
            r101l_api.closeNetPort(fd);
        }
    }
}
