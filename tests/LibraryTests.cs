using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace HSDAQNet.Tests
{
    /// <summary>
    /// The HSDAQNet calls that no sample program makes, called as a caller of the library would.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test creates its own handle here,
        /// and Dispose releases it.
        /// </summary>
        readonly nint device = Sys.HS_Device_Create("127.0.0.8");

        public void Dispose()
        {
            Sys.HS_Device_Release(device);
        }

        /// <summary>
        /// Expected level of a channel at a frame: 2.5 plus or minus 2.0, a period of 100 frames,
        /// each channel shifted a quarter period. Frame 0 gives 2.5 on channel 0 and 4.5 on channel
        /// 1.
        /// </summary>
        static float Signal(long frame, int ch)
        {
            return (float)(2.5 + 2.0 * Math.Sin(2 * Math.PI * frame / 100 + ch * Math.PI / 2));
        }

        /// <summary>
        /// Maps a 16-bit code onto 0–5 V and allows 1 mV either way. For 4.5 V, code 58982 gives
        /// 4.50004.
        /// </summary>
        static void AssertCode(float volts, uint code)
        {
            Assert.InRange(code / 65535.0 * 5, volts - 0.001, volts + 0.001);
        }

        [Fact]
        public void ConfigNumbersAndStrings_AreKeptAndGivenBack()
        {
            int value = -1;
            Assert.True(Config.HS_SetConfig(device, 3, 7, 1234));
            Assert.True(Config.HS_GetConfig(device, 3, 7, ref value));
            Assert.Equal(1234, value);
            // The variable still holds 1234 from the read above, so reading 0 here shows the call
            // wrote the never-set key's value.
            Assert.True(Config.HS_GetConfig(device, 3, 8, ref value));
            Assert.Equal(0, value);

            byte[] text = Encoding.ASCII.GetBytes("hello");
            int length = text.Length;
            Assert.True(Config.HS_SetConfigString(device, 3, 7, text, ref length));
            byte[] read = new byte[16];
            // On a string read, the length goes in as the buffer's capacity and comes back as the
            // number of bytes stored, 5 for "hello".
            length = read.Length;
            Assert.True(Config.HS_GetConfigString(device, 3, 7, read, ref length));
            Assert.Equal("hello", Encoding.ASCII.GetString(read, 0, length));
            // A capacity below the stored length truncates, so 3 gives "hel".
            length = 3;
            Assert.True(Config.HS_GetConfigString(device, 3, 7, read, ref length));
            Assert.Equal("hel", Encoding.ASCII.GetString(read, 0, length));
        }

        [Fact]
        public void LastError_IsSetExplainedAndCleared()
        {
            // Both GetErrorMessage overloads, the returned string and the filled StringBuilder,
            // must give the same text for code 4.
            ErrHandling.SetLastError(4);
            Assert.Equal(4u, ErrHandling.GetLastError());
            Assert.Equal("buffer overrun", ErrHandling.GetErrorMessage(ErrHandling.GetLastError()));
            StringBuilder text = new StringBuilder(64);
            ErrHandling.GetErrorMessage(4, text);
            Assert.Equal("buffer overrun", text.ToString());
            ErrHandling.ClearLastError();
            Assert.Equal(0u, ErrHandling.GetLastError());
        }

        [Fact]
        public void TriggerSettings_AreReadBack()
        {
            // Each per-channel array has two entries, matching the count of 2. On the read,
            // reserved starts at 9, so reading 0 back shows the call wrote it.
            Assert.True(HSIO.HS_SetAIAnalogTriggerParam(device, 2, new byte[] { 1, 0 }, new[] { 2f, 3f }, new[] { 1.5f, 1f }, 2, 10, 20, 0));
            int mode = 0;
            byte[] falls = new byte[2];
            float[] high = new float[2], low = new float[2];
            uint left = 0, right = 0, reserved = 9;
            Assert.True(HSIO.HS_GetAIAnalogTriggerParam(device, ref mode, falls, high, low, 2, ref left, ref right, ref reserved));
            Assert.Equal((2, 10u, 20u, 0u), (mode, left, right, reserved));
            Assert.Equal(new byte[] { 1, 0 }, falls);
            Assert.Equal(new[] { 2f, 3f }, high);
            Assert.Equal(new[] { 1.5f, 1f }, low);

            uint delay = 0;
            Assert.True(HSIO.HS_SetAIDelayTriggerParam(device, 500, 0));
            Assert.True(HSIO.HS_GetAIDelayTriggerParam(device, ref delay, ref reserved));
            Assert.Equal(500u, delay);
        }

        [Fact]
        public void ClearedBuffer_HoldsNothing_WhileTheTotalStillCounts()
        {
            // Scanning runs for about 50 ms before it is stopped. The running flag reads 1 while
            // scanning and 0 after the stop.
            Assert.True(HSIO.HS_SetAIScanParam(device, 4, 0, 0, 10000, 0, 0, 0));
            Assert.True(HSIO.HS_StartAIScan(device));
            Assert.True(HSIO.HS_TransmitDataCmd(device));
            Thread.Sleep(50);
            uint total = 0, running = 0, count = 0;
            ushort status = 0;
            Assert.True(HSIO.HS_GetTotalSamplingStatus(device, ref total, ref running));
            Assert.Equal(1u, running);
            Assert.True(HSIO.HS_StopAIScan(device));
            Assert.True(HSIO.HS_GetAIBufferStatus(device, ref status, ref count));
            Assert.True(count > 0);

            // Clearing empties the buffered count but leaves the running total above zero.
            Assert.True(HSIO.HS_ClearAIBuff(device));
            Assert.True(HSIO.HS_GetAIBufferStatus(device, ref status, ref count));
            Assert.Equal(0u, count);
            Assert.True(HSIO.HS_GetTotalSamplingStatus(device, ref total, ref running));
            Assert.True(total > 0);
            Assert.Equal(0u, running);
        }

        [Fact]
        public void EventCallback_IsCalledOnceWithItsParameter()
        {
            int calls = 0;
            nint parameter = 0;
            CallBackFun callback = p => { calls++; parameter = p; };
            // The test expects the buffered count to stop at exactly the 400 passed here, and the
            // callback to fire once with the 42 given at registration.
            Assert.True(HSIO.HS_SetAIScanParam(device, 4, 0, 0, 10000, 400, 0, 0));
            Assert.Equal(0, HSIO.HS_SetEventCallback(device, 0, 100, callback, 42));
            Assert.True(HSIO.HS_StartAIScan(device));
            ushort status = 0;
            uint count = 0;
            // Polls every 10 ms for at most about 2 s and stops early once 400 samples are
            // buffered.
            for (int i = 0; i < 200 && count < 400; i++)
            {
                Thread.Sleep(10);
                Assert.True(HSIO.HS_GetAIBufferStatus(device, ref status, ref count));
            }
            Assert.Equal(400u, count);
            Assert.Equal((1, (nint)42), (calls, parameter));
            Assert.Equal(0, HSIO.HS_RemoveEventCallback(device, 0));
            // Keeps the delegate reachable until after it has been removed, so it cannot be
            // collected while still registered.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void SyncInScan_IsReadFlatAndThroughPointers()
        {
            // Five entries: channel 0 as float, channel 1 as a code, then DI, DO and the count.
            // The read uses a capacity of 8 and expects 5 back.
            ushort[] channels = { 0, 1, 0, 0, 0 };
            ushort[] types = { (ushort)HSIO.SYNC_IN_TYPE.SYNC_IN_AI, (ushort)HSIO.SYNC_IN_TYPE.SYNC_IN_AI_HEX, (ushort)HSIO.SYNC_IN_TYPE.SYNC_IN_DI, (ushort)HSIO.SYNC_IN_TYPE.SYNC_IN_DO, (ushort)HSIO.SYNC_IN_TYPE.SYNC_IN_DWORD_CNT };
            Assert.True(HSIO.HS_SetSyncInScanParam(device, (uint)HSIO.SYNC_STATUS.SYNC_ENABE, channels, types, 5, 0, 0));
            uint header = 0, options = 0, reserved = 0;
            ushort actual = 0;
            ushort[] readChannels = new ushort[8], readTypes = new ushort[8];
            Assert.True(HSIO.HS_GetSyncInScanParam(device, ref header, readChannels, readTypes, 8, ref actual, ref options, ref reserved));
            Assert.Equal((1u, (ushort)5), (header, actual));
            Assert.Equal(types, readTypes[..5]);

            // The value 6 written here is expected in every frame's DI and DO fields.
            Assert.True(IO.WriteDO(device, 6));
            Assert.True(HSIO.HS_SetAIScanParam(device, 4, 0, 0, 1000, 0, 0, 0));
            Assert.True(HSIO.HS_StartAIScan(device));
            Thread.Sleep(50);
            Assert.True(HSIO.HS_StopAIScan(device));
            ushort status = 0;
            uint frames = 0;
            Assert.True(HSIO.HS_GetSyncInBufferStatus(device, ref status, ref frames));
            // At least eight frames are needed, four for each of the two reads below.
            Assert.True(frames >= 8);

            const int n = 4;
            // The flat read interleaves the two AI channels, so frame f sits at ai[2f] (float
            // bits) and ai[2f+1] (code). Packet numbers start at 0. One array, none, fills every
            // slot that has no configured type.
            uint[] packets = new uint[n], ai = new uint[2 * n], counts = new uint[n], none = new uint[n];
            ushort[] di = new ushort[n], dout = new ushort[n];
            Assert.Equal((uint)n, HSIO.HS_GetSyncInBuffer1D(device, packets, ai, di, dout, none, counts, none, none, n));
            for (int f = 0; f < n; f++)
            {
                Assert.Equal((uint)f, packets[f]);
                Assert.Equal(Signal(f, 0), BitConverter.UInt32BitsToSingle(ai[2 * f]));
                AssertCode(Signal(f, 1), ai[2 * f + 1]);
                Assert.Equal((6, 6), (di[f], dout[f]));
            }

            // The frames that follow, through one pointer a channel.
            uint[] packets2 = new uint[n], ai0 = new uint[n], ai1 = new uint[n], counts2 = new uint[n];
            ushort[] di2 = new ushort[n], dout2 = new ushort[n];
            // fixed pins each array while its address goes out as one pointer per channel. Unused
            // slots get one-element arrays holding a zero pointer.
            unsafe
            {
                fixed (uint* p = packets2, a0 = ai0, a1 = ai1, c = counts2)
                fixed (ushort* d = di2, o = dout2)
                    Assert.Equal((uint)n, HSIO.HS_GetSyncInBuffer(device, (nint)p, new[] { (nint)a0, (nint)a1 }, (nint)d, (nint)o, new nint[1], new[] { (nint)c }, new nint[1], new nint[1], n));
            }
            for (int f = 0; f < n; f++)
            {
                // The first read used up frames 0–3, so this read starts at frame 4 and its counts
                // are at least the last count already seen.
                Assert.Equal((uint)(n + f), packets2[f]);
                Assert.Equal(Signal(n + f, 0), BitConverter.UInt32BitsToSingle(ai0[f]));
                AssertCode(Signal(n + f, 1), ai1[f]);
                Assert.Equal((6, 6), (di2[f], dout2[f]));
                Assert.True(counts2[f] >= counts[n - 1]);
            }
        }

        /// <summary>
        /// 5 is binary 101, so bit 2 is set and bit 1 is not. Index 32 wraps to bit 0, so it is set
        /// in 1.
        /// </summary>
        [Theory]
        [InlineData(5, 2, true)]
        [InlineData(5, 1, false)]
        [InlineData(1, 32, true)]
        public void GetBit_TestsTheBitAtIndex_ModuloThirtyTwo(int value, int index, bool set)
        {
            Assert.Equal(set, HSIO.GetBit(value, index));
        }
    }
}
