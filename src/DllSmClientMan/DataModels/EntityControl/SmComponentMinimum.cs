/*
 * Slimmer component, channel and entity shapes that keep only identity, type and creation time.
 * With no constructors, componentEntities and entities stay null until assigned. type is a ulong
 * on the component but a string on the channel and entity.
 */
using System.Collections.Generic;
namespace DllSmClientMan
{
  class SmComponentMinimum
  {
    public string name;
    public ulong type;
    public string guid;
    public string oid;
    public ulong createTime;
    public List<SmEntityMinimum> componentEntities;
  }
  class SmChannelMinimum
  {
    public string name;
    public string type;
    public string guid;
    public string oid;
    public ulong createTime;
    public List<SmEntityMinimum> entities;
  }
  class SmEntityMinimum
  {
    public string guid;
    public string oid;
    public string type;
  }

}
