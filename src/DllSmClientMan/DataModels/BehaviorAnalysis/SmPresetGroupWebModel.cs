/*
 * Nested holders for preset group data: a list wrapper holds models, each model owns a sequence,
 * and each sequence holds uint indexes. Each constructor creates its child object or list, so a
 * new instance starts empty rather than null.
 */
using System.Collections.Generic;
namespace DllSmClientMan
{
  class SmPresetGroupList
  {
    public List<SmPresetGroupWebModel> PresetGroup;
    public SmPresetGroupList()
    {
      PresetGroup = new List<SmPresetGroupWebModel>();
    }
  }
  class SmPresetGroupWebModel
  {
    public string CamID;
    public string ID;
    public ulong PatrolInterval;
    public SmPresetGroupSequence Sequence;
    public ulong Using;
    public SmPresetGroupWebModel()
    {
      Sequence = new SmPresetGroupSequence();
    }
  }
  class SmPresetGroupSequence
  {
    public List<uint> Index;
    public SmPresetGroupSequence()
    {
      Index = new List<uint>();
    }
  }

}
