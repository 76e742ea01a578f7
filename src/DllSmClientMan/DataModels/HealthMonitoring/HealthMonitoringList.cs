/*
 * Wraps health readings in a list the constructor creates, so a new instance starts empty.
 */
using System.Collections.Generic;
namespace DllSmClientMan {
  class HealthMonitoringList
  {
    public List<HealthMonitoringData> HealthMonitoring;
    public HealthMonitoringList()
    {
      HealthMonitoring = new List<HealthMonitoringData>();
    }
  }
}
