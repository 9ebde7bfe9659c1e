/*
 * Checks tag memory operations on reader id 6 against tags found by single inventory rounds.
 * Inventory returns only the payloads that arrived during its own inventoryOnce, so a repeated
 * call in one test sees the current set of tags. Read requires a zero return value and a zero
 * reply error, then returns the reply's bytes. Offsets and lengths count 16-bit words of two data
 * bytes each. A refused operation shows up as a non-zero error in the newest reply of the matching
 * command.
 */
using System.Linq;
using Xunit;

namespace UHFReader.Tests
{
    public class TagMemoryTests
    {
        static readonly byte[] NoPassword = new byte[4];
        /// <summary>
        /// Written into password words and then passed to lockTag and killTag as the matching
        /// password.
        /// </summary>
        static readonly byte[] Password = { 0, 0, 0x12, 0x34 };

        static byte[][] Inventory(int fd)
        {
            int seen = Sdk.Of(fd).Length;
            r101l_api.inventoryOnce(fd, 6);
            return Sdk.Of(fd).Skip(seen).Select(r => r.Data).ToArray();
        }

        static byte[] Read(int fd, byte[] epc, int bank, int offset, int len)
        {
            // Reads always pass NoPassword, which is why the read of the locked bank at the end of
            // the lock test still succeeds.
            Assert.Equal(0, r101l_api.readTagData(fd, 12, epc, NoPassword, bank, offset, len, 6));
            Reply reply = Sdk.Last(fd, 25);
            Assert.Equal(0, reply.Err);
            return reply.Data;
        }

        [Fact]
        public void WrittenWordsReadBackAndAnEraseReadsBackZeros()
        {
            int fd = Sdk.Open(6);
            byte[] epc = Inventory(fd)[0];
            Assert.Equal(0, r101l_api.writeTagData(fd, 12, epc, NoPassword, 3, 1, 2, new byte[] { 1, 2, 3, 4 }, 6));
            Assert.Equal(0, r101l_api.blockWriteTagData(fd, 12, epc, NoPassword, 3, 3, 1, new byte[] { 5, 6 }, 6));
            // Words 0 to 3 of bank 3, eight bytes: word 0 is untouched (0, 0), words 1 and 2 come
            // from writeTagData and word 3 comes from blockWriteTagData.
            Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 4, 5, 6 }, Read(fd, epc, 3, 0, 4));
            Assert.Equal(0, r101l_api.blockEraseTagData(fd, 12, epc, NoPassword, 3, 2, 1, 6));
            // Three words from word 1: the erase zeroed word 2 and left words 1 and 3 as they
            // were.
            Assert.Equal(new byte[] { 1, 2, 0, 0, 5, 6 }, Read(fd, epc, 3, 1, 3));
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void WritingTheEpcWordsChangesWhatInventoryReports()
        {
            int fd = Sdk.Open(6);
            byte[] old = Inventory(fd)[1];
            byte[] epc = Enumerable.Range(0xA0, 12).Select(b => (byte)b).ToArray();
            // Six words of bank 1 from word 2 hold the 12 EPC bytes. The tag is addressed by its
            // old EPC, and the new EPC is the data.
            r101l_api.writeTagData(fd, 12, old, NoPassword, 1, 2, 6, epc, 6);
            // The rewritten tag keeps its place in the report order.
            Assert.Equal(epc, Inventory(fd)[1]);
            // From now on the tag answers to its new EPC.
            Assert.Equal(epc, Read(fd, epc, 1, 2, 6));
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void AnUnknownEpcABadBankOrAWordRangeOutsideTheBankIsRefused()
        {
            int fd = Sdk.Open(6);
            byte[] epc = Inventory(fd)[0];
            r101l_api.readTagData(fd, 12, new byte[12], NoPassword, 3, 0, 1, 6);
            // A tag that was not inventoried gives error 1.
            Assert.Equal(1, Sdk.Last(fd, 25).Err);
            r101l_api.writeTagData(fd, 12, epc, NoPassword, 4, 0, 1, new byte[2], 6);
            // Bank 4 is refused with error 4.
            Assert.Equal(4, Sdk.Last(fd, 26).Err);
            r101l_api.readTagData(fd, 12, epc, NoPassword, 2, 5, 2, 6);
            // Two words of bank 2 from word 5 lie outside the bank, so this also gives error 4.
            Assert.Equal(4, Sdk.Last(fd, 25).Err);
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void ALockedBankTakesWritesOnlyWithTheAccessPassword()
        {
            int fd = Sdk.Open(6);
            byte[] epc = Inventory(fd)[2];
            // Bank 0 words 2 and 3 now hold Password, so the lock needs Password and a lock with
            // the zero password fails with error 2.
            r101l_api.writeTagData(fd, 12, epc, NoPassword, 0, 2, 2, Password, 6);
            r101l_api.lockTag(fd, 12, epc, NoPassword, 0b1000, 6);
            Assert.Equal(2, Sdk.Last(fd, 28).Err);
            r101l_api.lockTag(fd, 12, epc, Password, 0b1000, 6);
            Assert.Equal(0, Sdk.Last(fd, 28).Err);

            r101l_api.writeTagData(fd, 12, epc, NoPassword, 3, 0, 1, new byte[] { 7, 7 }, 6);
            // Under this lock, a write or an erase of bank 3 without the password fails with error
            // 3. Bank 2 stays writable, and bank 3 takes a block write when Password is given.
            Assert.Equal(3, Sdk.Last(fd, 26).Err);
            r101l_api.blockEraseTagData(fd, 12, epc, NoPassword, 3, 0, 1, 6);
            Assert.Equal(3, Sdk.Last(fd, 30).Err);
            r101l_api.writeTagData(fd, 12, epc, NoPassword, 2, 0, 1, new byte[] { 7, 7 }, 6);
            Assert.Equal(0, Sdk.Last(fd, 26).Err);
            r101l_api.blockWriteTagData(fd, 12, epc, Password, 3, 0, 1, new byte[] { 8, 8 }, 6);
            Assert.Equal(0, Sdk.Last(fd, 31).Err);
            Assert.Equal(new byte[] { 8, 8 }, Read(fd, epc, 3, 0, 1));
            r101l_api.closeNetPort(fd);
        }

        [Fact]
        public void AKillWithTheNonZeroKillPasswordTakesTheTagOutOfTheField()
        {
            int fd = Sdk.Open(6);
            byte[] epc = Inventory(fd)[0];
            r101l_api.killTag(fd, 12, epc, NoPassword, 6);
            // Killing with the zero password is refused with error 2. It stays refused after bank
            // 0 words 0 and 1 are set to Password; only passing Password succeeds.
            Assert.Equal(2, Sdk.Last(fd, 29).Err);
            r101l_api.writeTagData(fd, 12, epc, NoPassword, 0, 0, 2, Password, 6);
            r101l_api.killTag(fd, 12, epc, NoPassword, 6);
            Assert.Equal(2, Sdk.Last(fd, 29).Err);
            r101l_api.killTag(fd, 12, epc, Password, 6);
            Assert.Equal(0, Sdk.Last(fd, 29).Err);

            // The killed tag is gone from inventory, two tags remain, and a read of it gives error
            // 1, as for a tag that was never inventoried.
            Assert.DoesNotContain(epc, Inventory(fd));
            Assert.Equal(2, Inventory(fd).Length);
            r101l_api.readTagData(fd, 12, epc, NoPassword, 3, 0, 1, 6);
            Assert.Equal(1, Sdk.Last(fd, 25).Err);
            r101l_api.closeNetPort(fd);
        }
    }
}
