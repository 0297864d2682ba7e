using System;
using System.Collections.Generic;

using Agilent.SS.Api;
using Agilent.SS.Hardware;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.Hardware;

namespace Agilent.SS.Host.Compact
{
	/// <summary>
	/// Class <see cref="ApplicationHostCapability"/> provides a common set of capability
	/// definitions for the application host that lives inside the signal generator main firmware.
	/// </summary>
	/// <seealso cref="Agilent.SS.Api.SystemCapability"/>
    public class ApplicationHostCapability : SystemCapability
	{
        #region Contruction
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationHostCapability"/> class.
        /// </summary>
        /// <param name="hwCap">A hardware capability object for the host.</param>
        public ApplicationHostCapability(HardwareCapability hwCap)
        {
            // This is set first because every IqChannel created below is given this maximum rate.
            IqSampleRateMax = 200000000L;

		    // hwCap is stored before the null checks. If it is null or has no boards,
		    // BasebandChannels is never assigned and the channel list stays empty.
		    HardwareCapability = hwCap;
            // -------
            // Create the basebandChannels from RTBSSC info
            // -------
            if (HardwareCapability == null)
                return;
            if (HardwareCapability.BoardDescriptions == null)
                return;
            // Only IQ boards take an index, so channels stay dense: boards IQ, other, IQ give
            // channels 0 and 1. Null entries are skipped without using an index.
            int i = 0;
            foreach(var brdInfo in HardwareCapability.BoardDescriptions)
            {
                if (brdInfo != null)
                {
                    if (brdInfo.DeviceType == HwDeviceType.IQ)
                    {
                        _iqCapList.Add(new IqChannel(i, IqSampleRateMax));
                        i++;
                    }
                }
            }

            BasebandChannels = _iqCapList;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This falls back to the base result when no firmware host client is registered; false
        /// selects the non-volatile file system.
        /// </summary>
        public override long GetAvailableNonVolatileMemory()
        {
            FirmwareHostRpcClient rpcClient = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (rpcClient == null)
                return base.GetAvailableNonVolatileMemory();

            long bytesFree = 0;
            rpcClient.FileSystemFree(false, out bytesFree);
            return bytesFree;
        }

        public override long GetAvailableVolatileMemory(int chanIndex)
        {
            // The index only gates the query. Any valid index gets the same volatile free-space
            // figure, and with no IQ channels every index returns 0.
            if (chanIndex < 0 || chanIndex >= _iqCapList.Count)
                return 0;

            long bytesFree = 0;
            FirmwareHostRpcClient rpcClient = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (rpcClient != null)
                rpcClient.FileSystemFree(true, out bytesFree);
            return bytesFree;
        }
        #endregion
		
		#region Private Members
        private List<IqChannel> _iqCapList = new List<IqChannel>();
		#endregion
    }
}
