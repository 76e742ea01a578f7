/*
 * Holds a list of events, created empty by the constructor. Each event pairs a signed Int64 type
 * with a source string.
 */
using System;
using System.Collections.Generic;

namespace DllSmClientMan
{
  class SmInterestingEvent
  {
    public List<SmEvent> Event;

    public SmInterestingEvent()
    {
      Event = new List<SmEvent>();
    }
  }

  class SmEvent
  {
    public Int64 Type;
    public String Source;
  }
}
