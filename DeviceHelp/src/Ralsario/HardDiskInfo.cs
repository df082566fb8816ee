/*
 * Collects physical disk details, and the ready volumes on each disk, through WMI queries. ReadAll
 * lists every Win32_DiskDrive, copies its caption, firmware, size and interface, then calls Read.
 * Read follows the disk-to-partition and partition-to-logical-disk associations and fills
 * Partitions with figures from DriveInfo. Errors are swallowed at each level, so a failing disk or
 * volume is simply left out, and an empty list comes back if the whole query fails.
 */
using System.Collections.Generic;
using System.Management; // 非常重要的引用，大家以后也都必须加上这个引用
using System.Text;       // 写字符要用到
using System.IO;         // 硬盘信息要用到
using System;


namespace Ralsario
{
    public class HardDiskInfo
    {
        public string DeviceID = "";//设备ID
        public string Caption = "";     //COMPAQ SATA HDD01 ATA Device
        public string FirmwareRevision = "";    //硬件版本
        public string InterfaceType = "";
        /// <summary>
        /// Size in bytes as reported by WMI; it stays 0 when the property is missing or not a
        /// number.
        /// </summary>
        public long Size = 0;

        /// <summary>
        /// One mounted volume on the disk, with sizes in bytes as reported by DriveInfo.
        /// </summary>
        public class PartitionInfo
        {
            public string VolumeLabel;
            public string Name;    //C:\
            public long TotalSize;		//分区容量的大小
            public long AvailableFreeSpace;	//可用空间大小
        }   //分区信息

        public List<PartitionInfo> Partitions = new List<PartitionInfo>();
        //记录一个硬盘上所有的分区信息


        //获取硬盘的信息，设备名等
        public void Read()
        {
            // DeviceID must be set first because it is quoted into the query. Partitions is reset
            // on each call, so repeated reads do not duplicate entries.
            try
            {
                if (Partitions == null)
                {
                    Partitions = new List<PartitionInfo>();
                }
                else
                {
                    Partitions.Clear();
                }
                PartitionInfo par = null;
                using ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + this.DeviceID + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                using ManagementObjectCollection partitionObjs = partitionSearcher.Get();
                foreach (ManagementObject partitionObj in partitionObjs)
                {
                    // Each partition of the disk is looked up in turn, and each logical disk found
                    // for it becomes one PartitionInfo.
                    string partitionId = partitionObj["DeviceID"].ToString();//  "Disk #0, Partition #0"
                    using ManagementObjectSearcher partitionToVolumeSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partitionId + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                    using ManagementObjectCollection volumeObjs = partitionToVolumeSearcher.Get();
                    foreach (ManagementObject obj2 in volumeObjs)
                    {
                        try
                        {
                            DriveInfo info = new DriveInfo(obj2["Name"].ToString());
                            // Volumes that are not ready are skipped, and an exception on one
                            // volume drops only that volume.
                            if (info.IsReady)
                            {
                                par = new PartitionInfo();
                                par.Name = info.Name;
                                par.VolumeLabel = info.VolumeLabel;
                                par.TotalSize = info.TotalSize;
                                par.AvailableFreeSpace = info.AvailableFreeSpace;
                                Partitions.Add(par);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public static List<HardDiskInfo> ReadAll()
        {
            List<HardDiskInfo> hardDiskInfos = new List<HardDiskInfo>();
            try
            {
                using ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                using ManagementObjectCollection diskDrives = diskDriveSearcher.Get();
                HardDiskInfo hardDisk = null;
                foreach (ManagementObject diskDrive in diskDrives)
                {
                    try
                    {
                        hardDisk = new HardDiskInfo();

                        // Caption is preferred, falling back to Model when Caption is null.
                        if (diskDrive["Caption"] != null)
                            hardDisk.Caption = diskDrive["Caption"].ToString();
                        else if (diskDrive["Model"] != null)
                            hardDisk.Caption = diskDrive["Model"].ToString();
                        if (diskDrive["FirmwareRevision"] != null)
                            hardDisk.FirmwareRevision = diskDrive["FirmwareRevision"].ToString();
                        // TryParse writes 0 into Size when the text is not a valid long.
                        if (diskDrive["Size"] != null)
                            long.TryParse(diskDrive["Size"].ToString(), out hardDisk.Size);
                        if (diskDrive["InterfaceType"] != null)
                            hardDisk.InterfaceType = diskDrive["InterfaceType"].ToString();
                        // A drive without DeviceID is skipped and not added, since Read cannot
                        // query its partitions without it.
                        if (diskDrive["DeviceID"] == null) continue;
                        hardDisk.DeviceID = diskDrive["DeviceID"].ToString();
                        //可以查到"\\.\PHYSICALDRIVE0" //物理硬盘的序号//这个在硬盘分区的方法里有用到

                        hardDisk.Read();
                        // An exception anywhere in this disk's block drops just this disk and
                        // moves on to the next.
                        hardDiskInfos.Add(hardDisk);
                    }
                    catch { }
                }

            }
            catch (Exception)
            {

            }
            return hardDiskInfos;
        }
    }


}
