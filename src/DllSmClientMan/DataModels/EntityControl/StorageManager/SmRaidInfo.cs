/*
 * Storage status tree: a RAID info record holds controllers, each controller holds drive groups,
 * and each drive group holds physical and virtual disk lists. Every wrapper constructor creates
 * its list, so a new SmRaidInfo can be walked down to DriveGroupInfo without null checks. Every
 * list starts empty, and the leaf classes carry only slot, status and space numbers.
 */
namespace DllSmClientMan
{
  class SmRaidInfo
  {
    public string Address;
    public string ModelName;
    public string Name;
    public string ParentUID;
    public SmRaidControllerList RaidControllerList;
    public ulong Status;
    public string UID;
    public SmRaidInfo()
    {
      RaidControllerList = new SmRaidControllerList();
    }
  }

  class SmRaidControllerList
  {
    public System.Collections.Generic.List<SmRaidController> RaidController;
    public SmRaidControllerList()
    {
      RaidController = new System.Collections.Generic.List<SmRaidController>();
    }
  }

  class SmRaidController
  {
    public SmDriveGroupInfoList DriveGroupInfoList;
    public SmRaidController()
    {
      DriveGroupInfoList = new SmDriveGroupInfoList();
    }
  }

  class SmDriveGroupInfoList
  {
    public System.Collections.Generic.List<SmDriveGroupInfo> DriveGroupInfo;
    public SmDriveGroupInfoList()
    {
      DriveGroupInfo = new System.Collections.Generic.List<SmDriveGroupInfo>();
    }
  }

  /// <summary>
  /// Both lists are created together, so a drive group always exposes physical and virtual disk
  /// lists, even when one of them is empty.
  /// </summary>
  class SmDriveGroupInfo
  {
    public SmPhysicalDiskList PhysicalDiskList;
    public SmVirtualDiskList VirtualDiskList;
    public SmDriveGroupInfo()
    {
      PhysicalDiskList = new SmPhysicalDiskList();
      VirtualDiskList = new SmVirtualDiskList();
    }
  }

  class SmPhysicalDiskList
  {
    public System.Collections.Generic.List<SmPhysicalDiskInfo> PhysicalDiskInfo;
    public SmPhysicalDiskList()
    {
      PhysicalDiskInfo = new System.Collections.Generic.List<SmPhysicalDiskInfo>();
    }
  }

  class SmVirtualDiskList
  {
    public System.Collections.Generic.List<SmVirtualDiskInfo> VirtualDiskInfo;
    public SmVirtualDiskList()
    {
      VirtualDiskInfo = new System.Collections.Generic.List<SmVirtualDiskInfo>();
    }
  }

  class SmPhysicalDiskInfo
  {
    /// <summary>
    /// These fields are signed longs, unlike the ulong Status on virtual disks, so they can hold
    /// negative values.
    /// </summary>
    public long SlotNumber;
    public long Status;
  }

  class SmVirtualDiskInfo
  {
    public ulong FreeSpace;
    public string Name;
    public ulong Status;
    public ulong TotalSpace;
    public ulong UsedRatio;
    public ulong UsedSpace;
  }
}
