namespace DllSmClientMan
{
  // Relocation message from the SM (message queue): the components in Mapping now belong to TargetID.
  public class MappingListUpdateList
  {
    public string TargetID;
    public MappingListUpdate[] Mapping;

    /// <summary>
    /// Starts with an empty array, so a newly built message has no mappings rather than a null
    /// Mapping.
    /// </summary>
    public MappingListUpdateList()
    {
      Mapping = new MappingListUpdate[0];
    }
  }

  public class MappingListUpdate
  {
    public string MappingID;
    public string MappingPID;
    public ulong MappingType;
  }
}
