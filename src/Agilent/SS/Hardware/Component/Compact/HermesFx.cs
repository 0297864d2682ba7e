using System;
using Diag = System.Diagnostics;

using Agilent.SignalSolution.Platform.DeviceDrivers;
using Agilent.SignalSolution.Platform.DeviceDrivers.PCIDriver;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.Hardware;
using Agilent.SS.Hardware;
using Agilent.SS.Application;

namespace Agilent.SS.Hardware.Component.Compact
{
    /// <summary>
    /// Represents an Fx device.
    /// </summary>
    public class HermesFx : FxComponentBase
    {
        #region Public Methods

        public HermesFx(Board board)
            : base(board)
        {
            // Only a HermesFx board with at most one channel is accepted, since the routing and
            // downloader below assume a single channel.
            if (board.BoardType != HWBoardType.HermesFx)
            {
                throw new SignalSolutionMessage(
                    string.Format("Fails to create Fx device.  Invalid board type: {0}", board.BoardType.ToString()),
                    "",
                    MessageType.Error);
            }

            if (board.ChannelCount > 1)
            {
                throw new SignalSolutionMessage(
                    string.Format("Fails to create Fx device.  Invalid number of channels: {0}", board.ChannelCount),
                    "",
                    MessageType.Error);
            }

            if (RegisterMap == null)
                RegisterMap = FxRegisterMapper.Instance.NewBitfieldMap(board, 0);

            // Channel memory goes through the RPC downloader instead of the base component's own
            // memory.
            UseInternalMemoryComponent = false;
            MemoryComponent = new SigGenDownloader(1);
        }

        /// <summary>
        /// Applies FX routing to configured sum/mod/restart start state.
        /// </summary>
        public override void ApplyRoutings()
        {
            if (!IsAllocated)
                return;

            RegisterMap["FX_DRQ_SX1_SEL"].Value = 3;

            RegisterMap["FX_TO_BB1_SEL.FX_TO_BB1_SUM_SEL"].Value = 1;
            RegisterMap["FX_TO_BB1_SEL.FX_TO_BB1_MRK_SEL"].Value = 0;
            // The sum size grows from 2 to 3 when the interferer is summed in.
            ulong sumSize = SumInterferer ? (ulong)3 : (ulong)2;
            RegisterMap["FX_TO_BB1_SEL.FX_TO_BB1_SUM_SIZE"].Value = sumSize;
            RegisterMap["FX_TO_SX1_SEL"].Value = 1;
            RegisterMap["FX_DRQ_IC_BB1_SEL"].Value = 1;
            SetShiftRegister(0, ShiftValues.double_qs);
            // Pulsing sync reset high then low makes the routing changes take effect together.
            RegisterMap["FX_SYNC_RESET"].Value = 1;
            RegisterMap["FX_SYNC_RESET"].Value = 0;
        }

        #endregion

        #region Protected Members

        protected virtual void CheckChannelAlignment(int channel)
        {
            if (!IsAllocated)
                return;

            ulong Status;

            // Check the status register
            Status = RegisterMap[String.Format("FX_FROMSX{0}_STATUS", channel + 1)].Value;
            // Any value other than 5 counts as an alignment failure on the link from SX.
            if (Status != 5)
            {
                // 32-bit pattern has a zero in the LSB. The 10-bit header pattern
                // has ones followed by a zero. When a pattern fails, the "ones"
                // count immediately does not equal 10. When the number of ones equals
                // six, the "pattern" is a bit in error. When the number of ones equals
                // two, the pattern is a bit out of sync by two bits. When the number
                // of ones equals three, the pattern is out of sync by one bit.
                RegisterMap["FX_TRAIN_PAT[43:32].FX_TRAIN_DIAG"].Value = 0x1;
                // The received word is built from the upper bits [43:32] shifted by 32 and OR'd
                // with the lower 32 bits.
                ulong Data = (RegisterMap[String.Format("FX_FROMSX{0}_DATA[43:32]", channel + 1)].Value << 32) |
                    RegisterMap[String.Format("FX_FROMSX{0}_DATA[31:0]", channel + 1)].Value;
                RegisterMap["FX_TRAIN_PAT[43:32].FX_TRAIN_DIAG"].Value = 0x0;

                // It is OK at this point to generate a hard exception.
                throw new SignalSolutionMessage(
                    String.Format("Alignment fails on board {0} slot {1}", TheBoard.Name, TheBoard.Slot),
                    String.Format("Sender = SX, Receiver = FX\nFrom SX{0}: Status = 0x{1:X}, Data = 0x{2:X}", channel + 1, Status, Data)
                    );
            }
        }

        #endregion

        #region Private Methods

        private const string _fxImgKey = "BBFX";

        // Downloads the FX FPGA.
        public override void LoadFpga()
        {
            if (TheBoard == null || !TheBoard.RealHW)
                return;

            // Check the allocation state.
            if (!IsAllocated)
            {
                throw new InvalidOperationException("Fails to load Fx FPGA.  The component is not allocated yet.");
            }

            // Loads Fx FPGA.
            RegisterMapper mapper = FxRegisterMapper.Instance;
            // The image is loaded first, then the chip is taken out of reset, then the TigerSharcs
            // are created; they depend on a running FPGA.
            LoadFpga(mapper["LoadFPGA1"], GetFpgaBits(), true);
            TakeOutOfReset();
            CreateTigerSharcs();
        }

        public void LoadFpga(byte[] fpgaImage, bool converted)
        {
            RegisterMapper mapper = FxRegisterMapper.Instance;
            LoadFpga(mapper["LoadFPGA1"], fpgaImage, converted);
            TakeOutOfReset();
            CreateTigerSharcs();
        }

        // Downloads the FPGA image to the 'FPGA 1' bitfield.
        // NOTE: For Hermes Fx, 'FPGA 1' does not exist.  We are in fact loading 'FPGA 2'.
        //       The 'TakeOutOfReset' takes both the FXA and FXB out of reset.  Therefore, 
        //       And to only download one FPGA, the routine is overloadeded to ignore the 
        //       reset portion.
        private void LoadFpga(Bitfield register, byte[] fpgaImage, bool converted)
        {
            if (!TheBoard.RealHW)
                return;

            BoardComponent component = new BoardComponent(register.Register.ComponentType.ToString(),
                                                          register.Register.ComponentType,
                                                          0, TheBoard.BoardIndex,
                                                          TheBoard.BoardType);

            // A converted image goes to the MercuryII driver's ConfigureComponent, and any other
            // board driver silently skips the load.
            if (converted)
            {
                MercuryII_Driver driver = TheBoard.Driver as MercuryII_Driver;
                if (driver != null)
                    driver.ConfigureComponent(component, fpgaImage, true); 
            }
            else
            {
                TheBoard.ConfigureComponent(component, fpgaImage);
            }
        }

        protected override byte[] GetFpgaBits()
        {
            byte[] bits = new byte[0];

            bits = ImageCache.Instance.GetImage(_fxImgKey);

            // The converted image is cached under one key, so every later load reuses it without
            // converting again.
            if (bits == null || bits.Length == 0)
            {
                byte[] img = FxRegisterMapper.Instance.GetImage(0);
                // Convert bitfile byte[] to xbinary byte[]
                bits = MercuryIIBitFileToImageConverter.Convert(ref img, reverseBytesInWord: true);
                // Cache fpga content into an image task manager.  
                ImageCache.Instance.AddImage(_fxImgKey, bits);
            }
            return bits;
        }

        /// <summary>
        /// Align does not guarantee that the Fx chip is in sync with the Sx.  
        /// </summary>
        public override bool CheckBitAlignment()
        {
            bool success = true;
            if (!IsAllocated)
                return success;

            // Latch the current status to check the diagnostic sticky bits.
            RegisterMap["FX_DIAG_LATCH"].Value = 0;

            // Make sure it is OK to generate an exception here.
            // The result does not guarantee that the Fx chip is in sync with the Sx.
            CheckChannelAlignment(0);

            // This is always true; a failure shows up as an exception from CheckChannelAlignment.
            return success;
        }

        /// <summary>
        /// Note: During Bit alignment, you need to change the scope trigger to the External
        /// Hint: since the alignment status corresponds to the following pattern
        /// Bit 31 - 10    Bit 9 - 0 
        /// 32 bit pattern   10bit header pattern
        /// </summary>
        public override void WriteTrainingPattern()
        {
            RegisterMap["FX_RESET_CNTRL"].Value = 0x3;
            RegisterMap["FX_TO_HOST_SEL"].Value = 0x8;
            RegisterMap["FX_TRAIN_PAT[43:32].TRAIN_MUX"].Value = 0;
            RegisterMap["FX_BB_EVEN_L_ODD_H"].Value = IsOddBoard ? (ulong)1 : (ulong)0;
            RegisterMap["FX_TRAIN_PAT[31:0]"].Value = 0x235C8329;  // Training pattern
            RegisterMap["FX_TRAIN_PAT[43:32].PATTERN"].Value = 0x9E1;   // Header bits
            RegisterMap["FX_USE_BITSLIP"].Value = 1;
            RegisterMap["FX_STR_FIFO_RESET"].Value = 0;
            // The SERDES reset is released in two steps, 0x1 then 0x3, and the second write frees
            // the receive state machine.
            RegisterMap["FX_SERDES_RESET_L"].Value = 0x1;
            // Free the state machine of DIO link for proper training alignment
            RegisterMap["FX_SERDES_RESET_L"].Value = 0x3;
            // The aux reset is pulsed so the new training settings start from a clean state.
            RegisterMap["FX_AUX_RESET"].Value = 1;
            RegisterMap["FX_AUX_RESET"].Value = 0;
            for (int i = 0; i < ChannelCount; ++i)
            {
                RegisterMap[String.Format("FX_TO_SX{0}_SEL", i + 1)].Value = 0;
                RegisterMap[String.Format("FX_TO_BB{0}_SEL.FX_TO_BB{0}_TRAIN", i + 1)].Value = 1;
                // DRAM ports are numbered 2*i+1, so channel 0 uses port P1.
                RegisterMap[String.Format("FX_TO_DRAM_P{0}_SEL", (2 * i + 1))].Value = 0;
            }
            if (IsOddBoard)
            {
                RegisterMap["FX_TO_ADJ_SEL"].Value = (ulong)0x40; // Bit 6 Train Enable
            }
            // Training Patterns propagate to DIG_OUT once per Ref Clk Period
        }

        public override void ResetRxStateMachineForTraining()
        {
            // Clearing bit 0 then setting it again restarts only the receive state machine and
            // keeps the other reset bit high.
            RegisterMap["FX_SERDES_RESET_L"].Value = 0x2;
            RegisterMap["FX_SERDES_RESET_L"].Value = 0x3;
        }

        public override void EndAlignment()
        {
            RegisterMap["FX_TRAIN_PAT[31:0]"].Value = 0;
            RegisterMap["FX_TRAIN_PAT[43:32]"].Value = 0;
            for (int i = 0; i < ChannelCount; ++i)
            {
                RegisterMap[String.Format("FX_TO_BB{0}_SEL.FX_TO_BB{0}_TRAIN", i + 1)].Value = 0;
            }
            if (IsOddBoard)
            {
                RegisterMap["FX_TO_ADJ_SEL"].Value = 0x0;
            }

            // Sync reset is pulsed after training is disabled so the data path restarts aligned.
            RegisterMap["FX_SYNC_RESET"].Value = 1;
            RegisterMap["FX_SYNC_RESET"].Value = 0;
        }

        public override void SetTrainingMuxToTimeSkew()
        {
            RegisterMap["FX_TRAIN_PAT[43:32].TRAIN_MUX"].Value = 1;
        }

        public override void EnableSyncReset()
        {
            RegisterMap["FX_SYNC_RESET"].Value = 0;
        }

        public override void EnableDataPath()
        {
            RegisterMap["FX_RESET_CNTRL"].Value = 3;   // Release kilo5
            RegisterMap["FX_SYNC_RESET"].Value = 0;
        }

        public override void DisableDataPath()
        {
            RegisterMap["FX_RESET_CNTRL"].Value = 1;   // Put the kilo5's back in reset.
            RegisterMap["FX_SYNC_RESET"].Value = 1;
        }

        #endregion
    }
}
