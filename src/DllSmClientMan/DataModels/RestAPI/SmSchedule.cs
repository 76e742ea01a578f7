/*
 * Schedule list holding plain schedules and a single holiday schedule, each with a list of start
 * and end time objects. SmHolidaySchedule and SmSchedule have the same fields but are separate
 * classes.
 */
using System;
using System.Collections.Generic;

namespace DllSmClientMan
{
  class SmScheduleList
  {
    public SmHolidaySchedule HolidaySchedule;
    public List<SmSchedule> Schedule;
    /// <summary>
    /// Only Schedule is created here. HolidaySchedule stays null until assigned, so check it before
    /// reading its ScheduleObject list.
    /// </summary>
    public SmScheduleList()
    {
      Schedule = new List<SmSchedule>();
    }
  }

  class SmHolidaySchedule
  {
    public String Description;
    public String Name;
    public String NameExt;
    public String ParentUID;
    public List<SmScheduleObject> ScheduleObject;
    public UInt64 ScheduleType;
    public UInt64 Type;
    public String UID;
    public Boolean UseHoliday;

    public SmHolidaySchedule()
    {
      ScheduleObject = new List<SmScheduleObject>();
    }
  }

  class SmSchedule
  {
    public String Description;
    public String Name;
    public String NameExt;
    public String ParentUID;
    public List<SmScheduleObject> ScheduleObject;
    public UInt64 ScheduleType;
    public UInt64 Type;
    public String UID;
    public Boolean UseHoliday;

    public SmSchedule()
    {
      ScheduleObject = new List<SmScheduleObject>();
    }
  }

  class SmScheduleObject
  {
    public String EndTime;
    public String StartTime;
    public UInt64 SubType;
  }
}
