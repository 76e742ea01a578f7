/*
 * A list wrapper created empty by its constructor. Each file entry keeps names, a size, and signed
 * Index and revision numbers.
 */
using System.Collections.Generic;
namespace DllSmClientMan
{
  class SmFileInfoList
  {
    public List<SmFileInfo> FileInfo;
    public SmFileInfoList()
    {
      FileInfo = new List<SmFileInfo>();
    }
  }
  class SmFileInfo
  {
    public string FileName;
    public ulong FileSize;
    public string FileUniqueName;
    public long Index;
    public long revision;
  }
}
