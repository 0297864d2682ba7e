/*
 * Drives Fx boards for diagnostics on this platform by overriding hooks of the base
 * DiagnosticAccess class. The overrides allocate Fx devices, load FPGA and DSP images, exchange
 * data with a TigerSharc port, and read or write board and module description registers. Register
 * access works on whichever board and component were last selected, so every block of reads or
 * writes is preceded by SelectBoard or SelectComponent calls. Startup, ReadBoardDescription and
 * WriteBoardDescription use the same register offsets and lengths. Startup collects a
 * BoardDescription for each real-hardware Fx device and publishes the list through
 * BoardDescriptions.
 */
using System.Collections.Generic;
using Agilent.SS.Hardware;
using Agilent.SS.Hardware.Component.Compact;
using Agilent.SS.Hardware.Component;
using Agilent.SS.Host.Compact;
using System.IO;
using Agilent.SignalSolution.Platform.DeviceDrivers;

namespace Agilent.SS.Diagnostic.Compact
{
    /// <summary>
    /// implement DiagnoticAccess for CF platform.
    /// </summary>
    public class DiagnosticHardwareAccess : DiagnosticAccess
    {
        /// <summary>
        /// Only Startup fills this list. It appends without clearing, and the same list object is
        /// then assigned to BoardDescriptions.
        /// </summary>
        private List<BoardDescription> _boardInfoList = new List<BoardDescription>();

        /// <summary>
        /// Initialize a <see cref="DiagnosticHardwareAccess"/> object.
        /// </summary>
        /// <param name="hwResManager">The hardware resource manager.</param>
        public DiagnosticHardwareAccess(HwResourceManager hwResManager)
            : base(hwResManager)
        { }

        /// <summary>
        /// Executes when self-test starts.
        /// </summary>
        protected override void OnSelfTestBegin()
        {
            // Starts from a state where no device is held. Only the first Fx device is then
            // allocated, and with no Fx device the method returns before any image is loaded.
            HardwareResourceManager.ReleaseAllDevices();

            var fxList = HardwareResourceManager.GetFxDevices();
            if (fxList.Count == 0)
                return;

            // Only index 0 is allocated here, and BootDsp, SendToDsp and LoadFxFpga all address Fx
            // device 0 as well.
            fxList[0].Allocate(0, 0x1C, false);

            // load the FPGA file
            SelectBoard(BoardTypeEnum.Fx, 0, 0);
            // The load order is the realtime DSP FPGA, then the Fx FPGA, then the DSP loader
            // image. Each LoadFpgaFile goes to the component selected just before it.
            SelectComponent(BoardComponentType.RealtimeDsp);
            LoadFpgaFile("turnon_sx1.bit");

            SelectComponent(BoardComponentType.FxFpga);
            LoadFpgaFile("v4_fx_stream_even_mta.bit");

            // load the DSP files
            LoadDspFile("OfTestTsApplication_TS1.ldr");
        }

        /// <summary>
        /// boot dsp.
        /// </summary>
        /// <param name="image">dsp image file</param>
        /// <param name="boardType">board type.</param>
        /// <param name="boardIndex">board index.</param>
        /// <param name="boardChannel">board channel.</param>
        /// <param name="dspIndex">dsp index.</param>
        /// <param name="boardComp">board component.</param>
        protected override void BootDsp(byte[] image, BoardTypeEnum boardType, int boardIndex, int boardChannel, int dspIndex, BoardComponentType boardCompType)
        {
            // The board type, index, channel, DSP index and component arguments are not used. The
            // image always goes to TigerSharc 0 of Fx device 0, and nothing happens when that
            // device is absent.
            var fx = HardwareResourceManager.GetFxDevice(0);
            if (fx == null)
                return;

            fx.GetTigerSharc(0).Boot(image);
        }

        /// <summary>
        /// send data to dsp.
        /// </summary>
        /// <param name="data">written data bytes.</param>
        /// <param name="result">read back data bytes.</param>
        protected override void SendToDsp(byte[] data, ref byte[] result)
        {
            var fx = HardwareResourceManager.GetFxDevice(0);
            if (fx == null)
                return;

            // write
            byte[] dataToSend = new byte[4096];
            // The payload is copied to the start of a zero-filled 4096-byte buffer. Both the send
            // and the receive below therefore use 4096 bytes whatever the length of data is; for
            // example, 10 bytes of data are followed by 4086 zero bytes.
            BinaryWriter writer = new BinaryWriter(new MemoryStream(dataToSend));
            foreach (var b in data)
            {
                writer.Write(b);
            }
            fx.GetTigerSharc(0).Port.Send(dataToSend, dataToSend.Length, 0);

            // read back
            fx.GetTigerSharc(0).Port.Receive(ref result, dataToSend.Length, 0);
        }

        /// <summary>
        /// Fx FPGA images go straight to the HermesFx device, and every other component uses the
        /// loader in the base class.
        /// </summary>
        protected override void LoadComponentFpga(byte[] image, BoardTypeEnum boardType, int boardIndex, int boardChannel, BoardComponentType boardComponent)
        {
            if (boardComponent == BoardComponentType.FxFpga)
            {
                LoadFxFpga(image);
            }
            else
            {
                base.LoadComponentFpga(image, boardType, boardIndex, boardChannel, boardComponent);
            }
        }

        private void LoadFxFpga(byte[] image)
        {
            // If device 0 is absent or is not a HermesFx, the image is dropped without an error.
            var hermes = HardwareResourceManager.GetFxDevice(0) as HermesFx;
            if (hermes == null)
                return;

            hermes.LoadFpga(image, false);
        }


        public override void WriteBoardDescription(byte[] hwId, byte[] partNum, byte[] serialNum, byte[] revision,
          byte[] ofRevision, byte[] name, byte[] optionFlags, byte[] extraInfo)
        {
            // write by register access
            BoardTypeEnum boardType = BoardType;
            // Only Fx boards are written; any other board type falls through the switch and
            // nothing is written. The board area and then the module area are written with the
            // offsets and lengths that the read paths use.
            switch (boardType)
            {
                case BoardTypeEnum.Fx:
                    // board description
                    SelectComponent(BoardComponentType.FXFpgaRegisterAccess);
                    WriteRegister(0x0, hwId, 16);
                    WriteRegister(0x58, optionFlags, 16);
                    WriteRegister(0x60, extraInfo, 16);

                    // module description
                    SelectComponent(BoardComponentType.FxModuleDescription);
                    WriteRegister(0x2, partNum, 96);
                    WriteRegister(0x14, serialNum, 96);
                    WriteRegister(0x26, revision, 40);
                    WriteRegister(0x31, ofRevision, 8);
                    WriteRegister(0x32, name, 104 * 2);
                    break;
            }
        }

        public override void ReadBoardDescription(BoardTypeEnum boardType, int boardIndex,
          out byte[] hwId, out byte[] partNum, out byte[] serialNum,
          out byte[] revision, out byte[] ofRevision, out byte[] name, out byte[] optionFlags, out byte[] extraInfo)
        {
            switch (boardType)
            {
                case BoardTypeEnum.Fx:
                    {
                        // Records whether this call started the self-test, so that the finally
                        // block ends it only in that case. A self-test already started by a caller
                        // is left running.
                        bool selfTestBegined = false;
                        try
                        {
                            if (!IsSelfTestRunning)
                            {
                                selfTestBegined = true;
                                OnSelfTestBegin();
                            }
                            // read board description
                            SelectBoard(boardType, boardIndex, 0);
                            SelectComponent(BoardComponentType.FXFpgaRegisterAccess);
                            hwId = ReadRegisterData(0x0, 16);
                            optionFlags = ReadRegisterData(0x58, 16);
                            extraInfo = ReadRegisterData(0x60, 16);

                            // read module description
                            SelectComponent(BoardComponentType.FxModuleDescription);
                            partNum = ReadRegisterData(0x2, 96);
                            serialNum = ReadRegisterData(0x14, 96);
                            revision = ReadRegisterData(0x26, 40);
                            ofRevision = ReadRegisterData(0x31, 8);
                            name = ReadRegisterData(0x32, 104 * 2);
                        }
                        finally
                        {
                            if (selfTestBegined)
                            {
                                OnSelfTestEnd();
                            }
                        }

                        break;
                    }
                default:
                    base.ReadBoardDescription(boardType, boardIndex, out hwId, out partNum, out serialNum,
                      out revision, out ofRevision, out name, out optionFlags, out extraInfo);
                    break;
            }
        }

        #region IDAService methods
        /// <summary>
        /// Start up the Diagnostic component.
        /// </summary>
        public override void Startup()
        {
            if (HardwareResourceManager != null)
            {
                this.HardwareResourceManager.ReleaseAllDevices();

                // With no Fx devices the method returns before BoardDescriptions is assigned, so
                // that property keeps its earlier value.
                var devList = HardwareResourceManager.GetFxDevices();
                if (devList.Count == 0)
                    return;

                foreach (var dev in devList)
                {
                    dev.Allocate(0, 0x1C, false);
                    // Devices that have no board, or whose board is not real hardware, are still
                    // allocated but get no description entry.
                    if (dev.TheBoard != null && dev.TheBoard.RealHW == true)
                    {
                        SelectBoard(BoardTypeEnum.Fx, dev.TheBoard.BoardIndex, 0);
                        this.SelectComponent(BoardComponentType.FXFpgaRegisterAccess);

                        byte[] boardId = ReadRegisterData(0x0, 16);
                        byte[] optionFlags = ReadRegisterData(0x58, 16);
                        byte[] extraInfo = ReadRegisterData(0x60, 16);

                        SelectComponent(BoardComponentType.FxModuleDescription);
                        byte[] partNum = ReadRegisterData(0x2, 96);
                        byte[] serialNum = ReadRegisterData(0x14, 96);
                        byte[] revision = ReadRegisterData(0x26, 40);
                        byte[] ofRevision = ReadRegisterData(0x31, 8);
                        byte[] name = ReadRegisterData(0x32, 104 * 2);

                        BoardDescription bd = new BoardDescription(BoardTypeEnum.Fx, dev.TheBoard.BoardIndex);
                        // Only the first byte of the 8-byte ofRevision read is passed on.
                        bd.SetBoardDescription(boardId, partNum, serialNum, revision, ofRevision[0], name,
                          optionFlags, extraInfo);

                        _boardInfoList.Add(bd);
                    }
                }

                //We set _boardInfoList to be 'BoardDescriptions' for all device in system
                this.BoardDescriptions = _boardInfoList;
            }
        }
        #endregion
        
    }
}
