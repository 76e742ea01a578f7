/*
 * Recording schedule list: each schedule owns mappings that pair an event type code with a
 * schedule UID. The outer list and each schedule's mapping list start empty from their
 * constructors.
 */
using System;
using System.Collections.Generic;

namespace DllSmClientMan {
  class SmRecordingScheduleList
  {
    public List<SmRecordingSchedule> RecordingSchedule;
    public SmRecordingScheduleList()
    {
      RecordingSchedule = new List<SmRecordingSchedule>();
    }
  }

  class SmRecordingSchedule
  {
    public String Description;
    public String Name;
    public String NameExt;
    public String ParentUID;
    public List<SmRecordingScheduleMapping> RecordingScheduleMapping;
    public UInt64 Revision;
    public UInt64 Type;
    public String UID;

    public SmRecordingSchedule()
    {
      RecordingScheduleMapping = new List<SmRecordingScheduleMapping>();
    }
  }

  class SmRecordingScheduleMapping
  {
    public UInt64 EventType;
    public String ScheduleUID;
  }
}
