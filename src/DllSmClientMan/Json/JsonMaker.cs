/*
 * Converts the program's channel, component, event, monitoring, license, login, RAID and RTSP
 * objects into indented JSON strings. Most public methods copy their input into an Sm* object and
 * serialize it; ConvertDBUpdateMsg instead serializes its argument as it is. Every serialization
 * uses the one settings object built in the constructor, which leaves null members out of the
 * output. Many converters return null instead of JSON when the input is null or the list they
 * build is empty, so callers must check for null. The three ConvertDashboardData overloads flatten
 * a device and its cameras into one status list, and private helpers decode SNMP disk text and
 * size strings. The only state is the settings object, which is set once and then only read, so
 * the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using DataCenterLib;
using WebServiceStubDll;
using LogLib;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Formatting = Newtonsoft.Json.Formatting;

using CommonLib;
using CommonLib.Channels;
using Newtonsoft.Json;
using CommonLib.Channels.Entities;
using XmlLib;
using CommonLib.Control;
using CommonLib.Control.Sector;

using System.Security.Cryptography;


namespace DllSmClientMan
{
    partial class JsonMaker : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and shared by every serialization call, so a change here
        /// changes the JSON from every converter.
        /// </summary>
        JsonSerializerSettings m_JsonSerializerSettings;

        /// <summary>
        /// Creates the shared serializer settings; nothing else has to be set up before any Convert
        /// or Make method is called.
        /// </summary>
        public JsonMaker()
        {
            m_JsonSerializerSettings = new JsonSerializerSettings();
            // With Ignore, a member left null is not written at all, rather than written as "key":
            // null. Several methods rely on this by setting a field to null when the data is
            // missing, so the field disappears from the output.
            m_JsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// Returns null when component is null. Otherwise the JSON carries the component's Uuid as
        /// a string and its ChannelType cast to uint, plus an oid only if the component has one
        /// stored among its temporary parameters.
        /// </summary>
        public string ConvertComponentHierarchy(BaseComponent component)
        {
            SmComponentMinimum comp = null;
            string strJson = null;
            string szOID;
            if (component != null)
            {
                comp = new SmComponentMinimum();
                // Guid.ToString() with no format argument gives the hyphenated 36-character form,
                // and every other Guid in this class is written the same way.
                comp.guid = component.Uuid.ToString();
                comp.type = (uint)component.ChannelType;
                
                // TryGetValue avoids a second lookup and leaves szOID null when the key is absent.
                if (component.m_lstTempParam.TryGetValue(TEMP_PARAM_KEY.OID, out szOID))
                {
                    comp.oid = szOID;
                }
                else
                {
                    // Because null members are ignored, a component without an OID produces JSON
                    // that has no oid key at all.
                    comp.oid = null;
                }

                // SmComponentMinimum holds only guid, type and oid, so this is the compact form of
                // a component.
                strJson = JsonConvert.SerializeObject(comp, Formatting.Indented, m_JsonSerializerSettings);
            }

            return strJson;
        }

        /// <summary>
        /// The channel and its entities go through ConvertToSmChannel, and the result is serialized
        /// either on its own or as a one-element list. A null channel gives null. An exception
        /// thrown while converting or serializing is logged and also gives null, and this is the
        /// only method in the class that catches exceptions.
        /// </summary>
        public string ConvertChannel(BaseChannel channel, List<BaseEntity> lstEntity, bool bListType)
        {
            string strJson = null;

            try
            {
                if (channel != null)
                {
                    SmChannel smChannel = ConvertToSmChannel(channel, lstEntity);

                    // When bListType is true the output is a JSON array holding one object, such
                    // as [ { ... } ], for receivers that expect a list even when only one channel
                    // is sent.
                    if (bListType == true)
                    {
                        List<SmChannel> lstSmChannel = new List<SmChannel>();
                        lstSmChannel.Add(smChannel);
                        strJson = JsonConvert.SerializeObject(lstSmChannel, Formatting.Indented, m_JsonSerializerSettings);
                    }
                    else
                    {
                        strJson = JsonConvert.SerializeObject(smChannel, Formatting.Indented, m_JsonSerializerSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message records the exception text and stack trace, and the method then
                // returns the still-null strJson.
                LogManager.OutputDebugString(MSGTYPE.MSGTYPE_ERROR, this, string.Format("JsonMaker::ConvertChannel Exception ({0})\n{1}", ex.Message, ex.StackTrace));
            }

            return strJson;
        }

        /// <summary>
        /// Gives null for a null entity, and also gives null when ConvertSmChannelEntity returns
        /// null, so no "null" literal is ever emitted.
        /// </summary>
        public string ConvertChannelEntity(BaseEntity entity)
        {
            SmChannelEntity smEntity = null;
            string strJson = null;
            if (entity != null)
            {
                smEntity = ConvertSmChannelEntity(entity);
                // This check keeps a failed conversion from being serialized as the JSON literal
                // null.
                if (smEntity != null)
                {
                    strJson = JsonConvert.SerializeObject(smEntity, Formatting.Indented, m_JsonSerializerSettings);
                }
            }

            return strJson;
        }

        /// <summary>
        /// Converts each entity in input order into one JSON array. A null list and an empty list
        /// both return null instead of "[]".
        /// </summary>
        public string ConvertChannelEntityList(List<BaseEntity> entity)
        {
            List<SmChannelEntity> listEntities;
            SmChannelEntity smEntity;
            string strJson = null;

            if (entity != null)
            {
                listEntities = new List<SmChannelEntity>();

                foreach (BaseEntity item in entity)
                {
                    // Each converted item is added as returned, without the null check that
                    // ConvertChannelEntity makes.
                    smEntity = ConvertSmChannelEntity(item);                    
                    listEntities.Add(smEntity);
                }

                // An empty input list skips serialization, and the method returns null.
                if(listEntities.Count > 0)
                {
                    strJson = JsonConvert.SerializeObject(listEntities, Formatting.Indented, m_JsonSerializerSettings);
                }            
            }

            return strJson;
        }

        /// <summary>
        /// Builds one event notification. Operation holds a fixed value, and the remaining fields
        /// are copied from the arguments: the Guids become strings, and the time is cast from long
        /// to ulong. Each entry of dicExtInfo becomes one SmParameter key and value pair, in the
        /// dictionary's enumeration order. The method always returns a JSON string, even when
        /// dicExtInfo is null or empty.
        /// </summary>
        public string MakeEventMessage(uint srcType, uint evtType, Guid uuid, Guid componentUuid, string strClassName, string userId, string keyword, long utc, uint nStatus, uint subEvtType, Guid elementUuid, Dictionary<string, string> dicExtInfo)
        {
            SmEventMessage smEventMsg = new SmEventMessage();
            smEventMsg.Operation = 161;
            smEventMsg.Type = evtType;
            smEventMsg.SubType = subEvtType;
            smEventMsg.Classification = strClassName;
            smEventMsg.Status = nStatus;
            smEventMsg.SourceType = srcType;
            // uuid identifies the event source, and componentUuid is written as its parent.
            smEventMsg.SourceID = uuid.ToString();
            smEventMsg.SourceParentID = componentUuid.ToString();
            smEventMsg.ResultKeyword = keyword;
            // The cast reinterprets the long without a range check, so a negative utc would come
            // out as a very large unsigned number.
            smEventMsg.OccurrenceTime = (ulong)utc;
            
            // A null or empty dictionary adds no parameters, and the Parameter collection is then
            // left as SmEventMessage created it.
            if (null != dicExtInfo)
            {
                if (0 < dicExtInfo.Count)
                {
                    SmParameter smParam;
                    foreach (KeyValuePair<string, string> item in dicExtInfo)
                    {
                        smParam = new SmParameter();
                        smParam.Key = item.Key;
                        smParam.Value = item.Value;
                        smEventMsg.Parameter.Add(smParam);
                    }
                }
            }

            // Unlike most converters here, the result is never null because every path reaches
            // serialization.
            return JsonConvert.SerializeObject(smEventMsg, Formatting.Indented, m_JsonSerializerSettings);
        }

        /// <summary>
        /// Writes the channel type as an int together with the OID. There is no null check, and a
        /// null strOID makes the oid key drop out of the JSON.
        /// </summary>
        public string ConvertComponentRegisterQuery(CHANNEL_TYPE type, string strOID)
        {
            SmComponentRegisterQuery smObject = new SmComponentRegisterQuery();
            smObject.type = (int)type;
            smObject.oid = strOID;

            return JsonConvert.SerializeObject(smObject, Formatting.Indented, m_JsonSerializerSettings);
        }

        /// <summary>
        /// Each SNMP sample in snmpInfo.m_lstSnmpData becomes one HealthMonitoringData entry in the
        /// same order. The method returns null when snmpInfo is null or has no samples.
        /// </summary>
        public string ConvertHealthMonitoring(SnmpInfo snmpInfo)
        {
            HealthMonitoringList healthlist;
            HealthMonitoringData healthdata;
            string strJson = null;

            if (snmpInfo != null)
            {
                healthlist = new HealthMonitoringList();

                // m_lstSnmpData is enumerated without a null check, so snmpInfo must always carry
                // a list.
                foreach (var item in snmpInfo.m_lstSnmpData)
                {
                    healthdata = new HealthMonitoringData();
                    healthdata.Uid = item.m_Uuid.ToString();
                    healthdata.ParentUid = item.m_ParentUuid.ToString();
                    healthdata.CreateTime = item.m_nCreateTime;
                    healthdata.Name = item.m_sName;
                    healthdata.Status = item.m_nResCode;
                    // Type is the same constant for every entry. The other fields come from the
                    // sample.
                    healthdata.Type = 4;
                    healthdata.SubType = item.m_nSubType;
                    // These are unchecked numeric casts to uint, so a negative source value would
                    // wrap around and a value too wide for uint would lose its high bits.
                    healthdata.ProcessorUsage = (uint)item.m_nCPU;
                    healthdata.MemoryUsage = (uint)item.m_nMemory;
                    healthdata.NetworkBytesPerSec = (uint)item.m_nBPS;
                    healthdata.DiskFreePercentage = (uint)item.m_nHDD;
                    healthdata.DiskTotalSize = (uint)item.m_nDiskTotalSize;
                    healthdata.DiskFreeSize = (uint)item.m_nDiskFreeSize;
                    healthdata.Address = item.m_strAddress;
                    healthdata.NameExt = item.m_sNameExt;
                    healthlist.HealthMonitoring.Add(healthdata);
                }

                // A list with no samples is not serialized, and the caller gets null.
                if (healthlist.HealthMonitoring.Count > 0)
                {
                    strJson = JsonConvert.SerializeObject(healthlist, Formatting.Indented, m_JsonSerializerSettings);
                }
            }

            return strJson;
        }

        /// <summary>
        /// Writes one license entry for each key in license.lstKeyInfo. A null license, a null key
        /// list or an empty key list each give null.
        /// </summary>
        public string ConvertLicenseInfo(License license)
        {
            SmLicenseKeyInfo smLicenseInfo;
            SmLicenseKeyInfoList smLicenseInfoList;
            string strJson = null;

            if (license != null && license.lstKeyInfo != null)
            {
                smLicenseInfoList = new SmLicenseKeyInfoList();

                foreach (var item in license.lstKeyInfo)
                {
                    smLicenseInfo = new SmLicenseKeyInfo();
                    // Activation is written as the integer 1 or 0 instead of a JSON boolean.
                    smLicenseInfo.Activate = item.bActivation ? 1 : 0;
                    smLicenseInfo.LicenseID = item.strLicenseID;
                    smLicenseInfo.ProductName = item.strProductName;
                    smLicenseInfo.ServerName = item.strSeverName;
                    // All entries take their UID from the owning license and not from the key, so
                    // every entry in one call shares the same UID.
                    smLicenseInfo.UID = license.Uuid.ToString();
                    smLicenseInfoList.License.Add(smLicenseInfo);                    
                }

                // An empty key list skips serialization, and the method returns null.
                if (smLicenseInfoList.License.Count > 0)
                {
                    strJson = JsonConvert.SerializeObject(smLicenseInfoList, Formatting.Indented, m_JsonSerializerSettings);
                }
            }

            return strJson;
        }

        /// <summary>
        /// Builds the login request for a component. The id is the component's Uuid, the
        /// clientVersion comes from its NetInfo, the ip comes from the caller, and the service is
        /// the channel type. Returns null for a null component, and component.NetInfo must be
        /// non-null because it is read without a check.
        /// </summary>
        public string ConvertLoginRequest(CommonLib.Channels.BaseComponent component, string strClientIP)
        {
            SmLoginRequest smLoginRequest;
            string strJson = null;
            string strPassword;

            if (component != null)
            {
                smLoginRequest = new SmLoginRequest();
                smLoginRequest.clientVersion = component.NetInfo.m_strVersion;
                smLoginRequest.id = component.Uuid.ToString();
                smLoginRequest.ip = strClientIP;
                // The password is not stored directly. It is the result of
                // WebServiceStub.EncryptPassword applied to the component's OID temporary
                // parameter.
                if (component.m_lstTempParam.ContainsKey(TEMP_PARAM_KEY.OID))
                {
                    strPassword = WebServiceStubDll.WebServiceStub.EncryptPassword(component.m_lstTempParam[TEMP_PARAM_KEY.OID]);
                }
                else
                {
                    // An empty string, unlike null, is still written, so the request always has a
                    // password key.
                    strPassword = "";
                }
                smLoginRequest.password = strPassword;
                smLoginRequest.service = (uint)component.ChannelType;
                strJson = JsonConvert.SerializeObject(smLoginRequest, Formatting.Indented, m_JsonSerializerSettings);
            }

            return strJson;
        }

        /// <summary>
        /// Converts server monitoring data into one flat list. Each server in infoList becomes one
        /// SmStatus, followed right away by one SmStatus for each of its cameras, so a server's
        /// cameras sit just after it. All values are turned into strings and stored in
        /// AdditionalProperties under fixed keys. TotalCount is the number of entries in the list,
        /// cameras included. The method returns null when infoList is null or produces no entries.
        /// </summary>
        public string ConvertDashboardData(MonitoringInfoList infoList)
        {
            SmStatus smStatus;
            string strJson = null;
            SmStatuses smStatuses;
            double dVirProc, dWorkSet;
            int nCpuProc;

            if (infoList != null)
            {
                smStatuses = new SmStatuses();

                foreach (MonitoringInfo item in infoList.m_lstMonitoringInfo)
                {
                    smStatus = new SmStatus();
                    smStatus.ID = item.Uuid.ToString();
                    smStatus.PID = item.ParentUuid.ToString();
                    smStatus.TYPE = item.m_nChannelType;
                    
                    // STATUS for a server is reduced to 1 when the CONNECTED bit is set and 0
                    // otherwise, whatever other bits are present.
                    int nStatus = (item.m_nStatus & (uint)ENTITY_STATUS.CONNECTED) == (uint)ENTITY_STATUS.CONNECTED ? 1 : 0;
                    smStatus.AdditionalProperties.Add("STATUS",     Convert.ToString(nStatus));
                    smStatus.AdditionalProperties.Add("OCCURENCE_TIME", Convert.ToString(item.m_nOccurenceTime));
                    smStatus.AdditionalProperties.Add("CPU_TOTAL",  Convert.ToString(item.m_nCpu));
                    smStatus.AdditionalProperties.Add("MEM_TOTAL",  Convert.ToString(item.m_nTotalMenory));               
                    smStatus.AdditionalProperties.Add("MEM_USED",   Convert.ToString(item.m_nMenory));
                    smStatus.AdditionalProperties.Add("BYTES_SENT", Convert.ToString(item.m_nNetworkBytesSent));
                    smStatus.AdditionalProperties.Add("BYTES_RECVD",Convert.ToString(item.m_nNetworkBytesReceived));
                    smStatus.AdditionalProperties.Add("NET_USAGE",  Convert.ToString(item.m_nNetworkUsage));

                    // The totals are reset for each server, so the per-process sums never carry
                    // over from the server before it.
                    nCpuProc = 0;
                    dVirProc = 0.0f;
                    dWorkSet = 0.0f;
                    // Sums CPU, virtual bytes and private working set over all of the server's
                    // applications. For example, two apps with CPU values 10 and 15 give
                    // CPU_RS_PROC of 25.
                    foreach (var appinfo in item.m_lstMonitoringAppInfo)
                    {
                        nCpuProc = appinfo.m_nCpu + nCpuProc;
                        dVirProc = appinfo.m_nVirtualBytes + dVirProc;
                        dWorkSet = appinfo.m_nWorkingSetPrivate + dWorkSet;
                    }
                    smStatus.AdditionalProperties.Add("CPU_RS_PROC",            Convert.ToString(nCpuProc));
                    // Convert.ToString on a double uses the current culture, so a fractional sum
                    // may be written with a comma instead of a point.
                    smStatus.AdditionalProperties.Add("VIRT_BYTES_RS_PROC",     Convert.ToString(dVirProc));
                    smStatus.AdditionalProperties.Add("WORK_SET_RS_PROC",       Convert.ToString(dWorkSet));        

                    // Each disk adds ten keys, each made of the disk's m_strName and a fixed
                    // suffix, so a disk named C gives keys such as C_DISK_FREE.
                    foreach (var diskInfo in item.m_lstMonitoringDiskInfo)
                    {
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_AVG_READ_TIME_SEC",        Convert.ToString(diskInfo.m_nAvgDiskSecRead));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_AVG_WRITE_TIME_SEC",       Convert.ToString(diskInfo.m_nAvgDiskSecWrite));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_AVG_READ_REQ_QUEUED",      Convert.ToString(diskInfo.m_nAvgDiskReadQueueLength));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_AVG_WRITE_REQ_QUEUED",     Convert.ToString(diskInfo.m_nAvgDiskWriteQueueLength));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_AVG_BYTES_PER_READ",       Convert.ToString(diskInfo.m_nAvgDiskBytesRead));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_AVG_BYTES_PER_WRITE",      Convert.ToString(diskInfo.m_nAvgDiskBytesWrite));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_DISK_TOTAL",               Convert.ToString(diskInfo.m_nTotalSpace));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_DISK_RS_USED",             Convert.ToString(diskInfo.m_nRsUseSpace));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_DISK_OTHERS_USED",         Convert.ToString(diskInfo.m_nOtherUseSpace));
                        smStatus.AdditionalProperties.Add(diskInfo.m_strName + "_DISK_FREE",                Convert.ToString(diskInfo.m_nFreeSpace));
                    }

                    // The server entry is added before its cameras, and this fixes the
                    // parent-then-children order in the output.
                    smStatuses.Status.Add(smStatus);

                    foreach (var item2 in item.m_lstMonitoringCameraInfo)
                    {
                        smStatus = new SmStatus();
                        smStatus.ID = item2.Uuid.ToString();
                        smStatus.PID = item2.ParentUuid.ToString();
                        smStatus.TYPE = item2.m_nChannelType;

                        // The flags are checked in a fixed order and a later match overwrites an
                        // earlier one. The priority is EVENT_DETECTED, then REC_PAUSED, then
                        // RECORDING, then CONNECTED. For example, CONNECTED|RECORDING gives
                        // RECORDING, and no matching bits leave 0.
                        MONITORING_UNIT_STATUS status = 0;

                        ENTITY_STATUS entityStatus = (ENTITY_STATUS)item2.m_nStatus;

                        if ((entityStatus & ENTITY_STATUS.CONNECTED) == ENTITY_STATUS.CONNECTED)
                        {
                            status = MONITORING_UNIT_STATUS.CONNECTED;
                        }

                        if ((entityStatus & ENTITY_STATUS.RECORDING) == ENTITY_STATUS.RECORDING)
                        {
                            status = MONITORING_UNIT_STATUS.RECORDING;
                        }

                        if ((entityStatus & ENTITY_STATUS.REC_PAUSED) == ENTITY_STATUS.REC_PAUSED)
                        {
                            status = MONITORING_UNIT_STATUS.REC_PAUSED;
                        }

                        if ((entityStatus & ENTITY_STATUS.EVENT_DETECTED) == ENTITY_STATUS.EVENT_DETECTED)
                        {
                            status = MONITORING_UNIT_STATUS.EVENT_DETECTED;
                        }

                        // STATUS is written as the enum's integer value, not its name.
                        smStatus.AdditionalProperties.Add("STATUS", Convert.ToString((int)status));
                        // A camera's disk status always goes under the key with index 1.
                        smStatus.AdditionalProperties.Add("1_DISK_STATUS", Convert.ToString((int)item2.m_nDiskStatus));
                        smStatus.AdditionalProperties.Add("RETENTION_PERIOD", Convert.ToString(item2.m_nRecAutodelDuration));
                        smStatus.AdditionalProperties.Add("REC_WIDTH", Convert.ToString(item2.m_nRecordWidth));
                        smStatus.AdditionalProperties.Add("REC_HEIGHT", Convert.ToString(item2.m_nRecordHeight));
                        // The stored framerate is divided by 1000 before output. For example,
                        // 30000 is written as 30.
                        smStatus.AdditionalProperties.Add("REC_PROFILE_FRAMERATE", Convert.ToString((item2.m_nRecordFramerate / 1000)));
                        smStatus.AdditionalProperties.Add("REC_PROFILE_BITRATE", Convert.ToString(item2.m_nRecordBitrate));

                        smStatuses.Status.Add(smStatus);
                    }
                }

                // TotalCount is set only when there is at least one entry. An empty result skips
                // serialization, and the method returns null.
                if(smStatuses.Status.Count > 0)
                {
                    smStatuses.TotalCount = (ulong)smStatuses.Status.Count;
                    strJson = JsonConvert.SerializeObject(smStatuses, Formatting.Indented, m_JsonSerializerSettings);
                }
            }      
    
            return strJson;
        }

       
        /// <summary>
        /// Works like the server overload, but for DVR SNMP data. Each DVR gets one entry holding
        /// its SNMP result code and device status, and numbered disk keys only when the SNMP
        /// response code is OK. Its cameras follow it, each with only a STATUS value. Returns null
        /// for null input or an empty result.
        /// </summary>
        public string ConvertDashboardData(DVRSnmpInfo info)
        {
            SmStatus smStatus;
            string strJson = null;
            SmStatuses smStatuses;

            if (info != null)
            {
                smStatuses = new SmStatuses();
                foreach (DVRSnmpData item in info.m_lstDvrSnmpData)
                {
                    smStatus = new SmStatus();


                    // GetMaxDisk2 runs only for OK responses, and it runs before the disk lists
                    // are read below.
                    if (item.m_nResCode == (uint)DvrSnmpErrorCode.STATUS_STATE_CODE_OK)
                        item.GetMaxDisk2();

                    smStatus.ID = item.m_Uuid.ToString();
                    smStatus.PID = item.m_ParentUuid.ToString();
                    smStatus.TYPE = item.m_nChannelType;

                    // SNMP_STATUS holds the raw response code, so a receiver can tell a failed
                    // SNMP query apart from a device status.
                    smStatus.AdditionalProperties.Add("SNMP_STATUS", Convert.ToString((int)item.m_nResCode));
                    smStatus.AdditionalProperties.Add("STATUS", Convert.ToString(item.m_nDeviceStatus));

                    //디스크 
                    if (item.m_nResCode == (uint)DvrSnmpErrorCode.STATUS_STATE_CODE_OK)
                    {
                        // Disk entries are read only when the response code is OK, and in that
                        // case m_lstDiskInfo must be non-null.
                        foreach (var diskinfo in item.m_lstDiskInfo)
                        {
                            // The five HDD lists are read at the same index i, so the full, fail
                            // and total-size lists must be at least as long as m_lstStrHDDCheck.
                            // Keys are numbered from 1 by position, so the first disk gives
                            // 1_DISK_STATUS and 1_DISK_TOTAL.
                            for (int i = 0; i < diskinfo.m_lstStrHDDCheck.Count; i++)
                            {
                                smStatus.AdditionalProperties.Add(System.Convert.ToString(i + 1) + "_DISK_STATUS", Convert.ToString((int)ConvertMonitoringDiskStatus(diskinfo.m_lstStrHDDCheck[i], diskinfo.m_lstStrHDDFullStatus[i], diskinfo.m_lstStrHDDFailStatus[i])));
                                smStatus.AdditionalProperties.Add(System.Convert.ToString(i + 1) + "_DISK_TOTAL", Convert.ToString(ConvertDvrSnmpHddSize(diskinfo.m_lstStrHDDTotalSize[i])));
                            }
                        }

                        smStatuses.Status.Add(smStatus);
                    }
                    else
                    {
                        // A DVR with a failed SNMP response is still listed, with only its
                        // SNMP_STATUS and STATUS keys.
                        smStatuses.Status.Add(smStatus);
                    }

                    // Each DVR's cameras are appended after the DVR entry, whatever its SNMP
                    // result.
                    foreach (var item2 in item.m_lstCameraInfo)
                    {
                        smStatus = new SmStatus();
                        smStatus.ID = item2.m_Uuid.ToString();
                        smStatus.PID = item2.m_ParentUuid.ToString();
                        // Camera type comes from m_nType. The parent device uses m_nChannelType.
                        smStatus.TYPE = item2.m_nType;

                        MONITORING_UNIT_STATUS status = 0;

                        ENTITY_STATUS entityStatus = (ENTITY_STATUS)item2.m_nStatus;

                        if ((entityStatus & ENTITY_STATUS.CONNECTED) == ENTITY_STATUS.CONNECTED)
                        {
                            status = MONITORING_UNIT_STATUS.CONNECTED;
                        }

                        if ((entityStatus & ENTITY_STATUS.RECORDING) == ENTITY_STATUS.RECORDING)
                        {
                            status = MONITORING_UNIT_STATUS.RECORDING;
                        }

                        if ((entityStatus & ENTITY_STATUS.REC_PAUSED) == ENTITY_STATUS.REC_PAUSED)
                        {
                            status = MONITORING_UNIT_STATUS.REC_PAUSED;
                        }

                        if ((entityStatus & ENTITY_STATUS.EVENT_DETECTED) == ENTITY_STATUS.EVENT_DETECTED)
                        {
                            status = MONITORING_UNIT_STATUS.EVENT_DETECTED;
                        }

                        smStatus.AdditionalProperties.Add("STATUS", Convert.ToString((int)status));

                        smStatuses.Status.Add(smStatus);
                    }
                }

                // An empty result returns null and leaves TotalCount unset.
                if (smStatuses.Status.Count > 0)
                {
                    smStatuses.TotalCount = (ulong)smStatuses.Status.Count;
                    strJson = JsonConvert.SerializeObject(smStatuses, Formatting.Indented, m_JsonSerializerSettings);
                }
            }

            return strJson;
        }


        /// <summary>
        /// Same layout as the DVR overload, for NVR SNMP data. It differs in calling GetMaxDisk
        /// instead of GetMaxDisk2, using NvrSnmpErrorCode, and parsing disk sizes with
        /// ConvertNvrSnmpHddSize, which expects two-letter units such as GB.
        /// </summary>
        public string ConvertDashboardData(NVRSnmpInfo info)
        {
            SmStatus smStatus;
            string strJson = null;
            SmStatuses smStatuses;

            if (info != null)
            {
                smStatuses = new SmStatuses();
                foreach (NVRSnmpData item in info.m_lstNvrSnmpData)
                {
                    smStatus = new SmStatus();

                    // GetMaxDisk runs only for OK responses, and it runs before the disk lists are
                    // read.
                    if (item.m_nResCode == (uint)NvrSnmpErrorCode.STATUS_STATE_CODE_OK)
                        item.GetMaxDisk();

                    smStatus.ID = item.m_Uuid.ToString();
                    smStatus.PID = item.m_ParentUuid.ToString();
                    smStatus.TYPE = item.m_nChannelType;

                    smStatus.AdditionalProperties.Add("SNMP_STATUS", Convert.ToString((int)item.m_nResCode));
                    smStatus.AdditionalProperties.Add("STATUS", Convert.ToString(item.m_nDeviceStatus));

                    //디스크 
                    if (item.m_nResCode == (uint)NvrSnmpErrorCode.STATUS_STATE_CODE_OK)
                    {
                        foreach (var diskinfo in item.m_lstDiskInfo)
                        {
                            for (int i = 0; i < diskinfo.m_lstStrHDDCheck.Count; i++)
                            {
                                smStatus.AdditionalProperties.Add(System.Convert.ToString(i + 1) + "_DISK_STATUS", Convert.ToString((int)ConvertMonitoringDiskStatus(diskinfo.m_lstStrHDDCheck[i], diskinfo.m_lstStrHDDFullStatus[i], diskinfo.m_lstStrHDDFailStatus[i])));
                                // Disk totals from NVRs come as strings such as "2TB" or "500GB",
                                // and they are turned into whole gigabytes.
                                smStatus.AdditionalProperties.Add(System.Convert.ToString(i + 1) + "_DISK_TOTAL", Convert.ToString(ConvertNvrSnmpHddSize(diskinfo.m_lstStrHDDTotalSize[i])));
                            }
                        }

                        smStatuses.Status.Add(smStatus);
                    }
                    else
                    {
                        // A failed SNMP response still adds the NVR, with no disk keys.
                        smStatuses.Status.Add(smStatus);
                    }

                    foreach (var item2 in item.m_lstCameraInfo)
                    {
                        smStatus = new SmStatus();

                        smStatus.ID = item2.m_Uuid.ToString();
                        smStatus.PID = item2.m_ParentUuid.ToString();
                        smStatus.TYPE = item2.m_nType;

                        MONITORING_UNIT_STATUS status = 0;

                        ENTITY_STATUS entityStatus = (ENTITY_STATUS)item2.m_nStatus;

                        if ((entityStatus & ENTITY_STATUS.CONNECTED) == ENTITY_STATUS.CONNECTED)
                        {
                            status = MONITORING_UNIT_STATUS.CONNECTED;
                        }

                        if ((entityStatus & ENTITY_STATUS.RECORDING) == ENTITY_STATUS.RECORDING)
                        {
                            status = MONITORING_UNIT_STATUS.RECORDING;
                        }

                        if ((entityStatus & ENTITY_STATUS.REC_PAUSED) == ENTITY_STATUS.REC_PAUSED)
                        {
                            status = MONITORING_UNIT_STATUS.REC_PAUSED;
                        }

                        if ((entityStatus & ENTITY_STATUS.EVENT_DETECTED) == ENTITY_STATUS.EVENT_DETECTED)
                        {
                            status = MONITORING_UNIT_STATUS.EVENT_DETECTED;
                        }

                        smStatus.AdditionalProperties.Add("STATUS", Convert.ToString((int)status));

                        smStatuses.Status.Add(smStatus);
                    }
                }

                if (smStatuses.Status.Count > 0)
                {
                    smStatuses.TotalCount = (ulong)smStatuses.Status.Count;
                    strJson = JsonConvert.SerializeObject(smStatuses, Formatting.Indented, m_JsonSerializerSettings);
                }
            }

            return strJson;
        }

        /// <summary>
        /// Wraps one drive group in the nesting the RAID JSON expects. The RAID info holds one
        /// controller, the controller holds one drive group, and the drive group holds the physical
        /// and virtual disk lists. Returns null only when driveGroupInfo is null.
        /// </summary>
        public string ConvertRaidInfo(DriveGroupInfo driveGroupInfo)
        {
            SmRaidInfo smRaidInfo;
            SmPhysicalDiskInfo smPhysicalDiskInfo;
            SmVirtualDiskInfo smVirtualDiskInfo;
            SmDriveGroupInfo smDriveGroupInfo;
            SmRaidController smRaidController;

            string strJson = null;
            List<VirtualDiskInfo> lstVirtualDisk;
            List<PhysicalDiskInfo> lstPhysicalDisk;

            if (driveGroupInfo != null)
            {
                smRaidInfo = new SmRaidInfo();
                smRaidInfo.Address = driveGroupInfo.m_strAddress;
                smRaidInfo.ModelName = driveGroupInfo.m_strModelName;
                smRaidInfo.Name = driveGroupInfo.m_strName;
                smRaidInfo.UID = driveGroupInfo.Uuid.ToString();
                smRaidInfo.ParentUID = driveGroupInfo.ParentUuid.ToString();

                // A single drive group collects every physical and every virtual disk from the
                // input.
                smDriveGroupInfo = new SmDriveGroupInfo();

                lstPhysicalDisk = driveGroupInfo.m_lstPhysicalDiskInfo;
                // A null disk list is skipped and leaves that list empty in the output, with no
                // error.
                if(lstPhysicalDisk!= null)
                {
                    foreach (var item in lstPhysicalDisk)
                    {
                        smPhysicalDiskInfo = new SmPhysicalDiskInfo();
                        smPhysicalDiskInfo.Status = item.m_nStatus;
                        smPhysicalDiskInfo.SlotNumber = item.m_nSlotNumber;
                        smDriveGroupInfo.PhysicalDiskList.PhysicalDiskInfo.Add(smPhysicalDiskInfo);
                    }
                }


                lstVirtualDisk = driveGroupInfo.m_lstVirtualDiskInfo;
                if (lstVirtualDisk != null)
                {
                    foreach (var item in lstVirtualDisk)
                    {
                        smVirtualDiskInfo = new SmVirtualDiskInfo();
                        smVirtualDiskInfo.Name = item.m_strName;
                        smVirtualDiskInfo.Status = item.m_nStatus;
                        smVirtualDiskInfo.TotalSpace = item.m_nTotalSpace;
                        smVirtualDiskInfo.UsedSpace = item.m_nUsedSpace;
                        smVirtualDiskInfo.FreeSpace = item.m_nFreeSpace;
                        smVirtualDiskInfo.UsedRatio = item.m_nUsedRatio;
                        smDriveGroupInfo.VirtualDiskList.VirtualDiskInfo.Add(smVirtualDiskInfo);
                    }
                }
                
                // Exactly one controller and one drive group are always written, even when both
                // disk lists are empty.
                smRaidController = new SmRaidController();
                smRaidController.DriveGroupInfoList.DriveGroupInfo.Add(smDriveGroupInfo);

                smRaidInfo.RaidControllerList.RaidController.Add(smRaidController);
                // This is serialized whether or not any disks were added, so a non-null input
                // always produces JSON.
                strJson = JsonConvert.SerializeObject(smRaidInfo, Formatting.Indented, m_JsonSerializerSettings);
            }

            return strJson;
        }

        /// <summary>
        /// Serializes the message object as it is, so its field names come from DBUpdateMsg itself.
        /// A null message gives null.
        /// </summary>
        public string ConvertDBUpdateMsg(DBUpdateMsg msg)
        {
            string strJson = null;

            if (msg != null)
            {
                strJson = JsonConvert.SerializeObject(msg, Formatting.Indented, m_JsonSerializerSettings);
            }

            return strJson;
        }

        /// <summary>
        /// Copies the RTSP digest values (command, nonce, realm, response and uri) into the
        /// Authentication part and the username into User. Returns null for null input.
        /// </summary>
        public string ConvertRtspAuthority(RtspAuthority rtspAuthority)
        {
            string strJson = null;
            SmUserRight userRight;
            if (rtspAuthority != null)
            {
                userRight = new SmUserRight();
                userRight.Authentication.Command = rtspAuthority.command;
                userRight.Authentication.Nonce = rtspAuthority.nonce;
                userRight.Authentication.Realm = rtspAuthority.realm;
                userRight.Authentication.Response = rtspAuthority.response;
                userRight.Authentication.Uri = rtspAuthority.uri;
                userRight.User = rtspAuthority.username;

                strJson = JsonConvert.SerializeObject(userRight, Formatting.Indented, m_JsonSerializerSettings);
            }

            return strJson;
        }

        /// <summary>
        /// Turns a map from profile type to value into fixed high, medium, low, record and
        /// recordEvent fields. A null map gives null. A profile type missing from the map is
        /// written as 0, so { HIGH: 5 } gives high 5 and all other fields 0.
        /// </summary>
        SmProfile ConvertProfileList(Dictionary<PROFILE_TYPE, UInt16> lstProfile)
        {
            SmProfile smProfile = null;

            if (lstProfile != null)
            {
                smProfile = new SmProfile();

                // ContainsKey before the indexer avoids the KeyNotFoundException the indexer
                // throws for an absent key. The UInt16 value widens to ulong without loss.
                smProfile.high = (ulong)(lstProfile.ContainsKey(PROFILE_TYPE.HIGH) == true ? lstProfile[PROFILE_TYPE.HIGH] : 0);
                smProfile.medium = (ulong)(lstProfile.ContainsKey(PROFILE_TYPE.MEDIUM) == true ? lstProfile[PROFILE_TYPE.MEDIUM] : 0);
                smProfile.low = (ulong)(lstProfile.ContainsKey(PROFILE_TYPE.LOW) == true ? lstProfile[PROFILE_TYPE.LOW] : 0);
                smProfile.record = (ulong)(lstProfile.ContainsKey(PROFILE_TYPE.RECORD) == true ? lstProfile[PROFILE_TYPE.RECORD] : 0);
                smProfile.recordEvent = (ulong)(lstProfile.ContainsKey(PROFILE_TYPE.RECORD_EVENT) == true ? lstProfile[PROFILE_TYPE.RECORD_EVENT] : 0);                
            }

            return smProfile;
        }

        /// <summary>
        /// Copies a device's network settings into the transfer object. This covers each protocol's
        /// address and port, DDNS and login data, and model, vendor and version details. Returns
        /// null for null input.
        /// </summary>
        SmNetworkInformation ConvertNetworkInformation(NetworkInfo netInfo)
        {
            SmNetworkInformation smNetInfo = null;

            if (netInfo != null)
            {
                smNetInfo = new SmNetworkInformation();

                // Each protocol's address comes from GetAddress with that protocol's ADDRESS_TYPE,
                // and its port comes from GetPort the same way below.
                smNetInfo.addressList.http = netInfo.GetAddress(ADDRESS_TYPE.HTTP);
                smNetInfo.addressList.https = netInfo.GetAddress(ADDRESS_TYPE.HTTPS);
                smNetInfo.addressList.rtsp = netInfo.GetAddress(ADDRESS_TYPE.RTSP);
                smNetInfo.addressList.tcp = netInfo.GetAddress(ADDRESS_TYPE.TCP);
                smNetInfo.addressList.wan = netInfo.GetAddress(ADDRESS_TYPE.WAN);
                smNetInfo.addressType = (ulong)netInfo.m_nConnectType;

                // Null or empty credentials and identifiers become "", so these keys are always
                // written instead of being dropped by the null-ignoring settings.
                smNetInfo.ddnsID = string.IsNullOrEmpty(netInfo.m_strDdnsID) == true ? "" : netInfo.m_strDdnsID;
                smNetInfo.ddnsPassword = string.IsNullOrEmpty(netInfo.m_strDdnsPassword) == true ? "" : netInfo.m_strDdnsPassword;
                smNetInfo.devProtocolType = (ulong)netInfo.m_nDevProtocolType;
                smNetInfo.id = string.IsNullOrEmpty(netInfo.m_strID) == true ? "" : netInfo.m_strID;
                smNetInfo.macAddress = string.IsNullOrEmpty(netInfo.m_strMacAddress) == true ? "" : netInfo.m_strMacAddress;
                smNetInfo.medProtocolType = (ulong)netInfo.m_nMedProtocolType;
                // These model and version strings are not normalized, so a null value simply
                // leaves its key out of the JSON.
                smNetInfo.modelName = netInfo.m_strModelName;
                smNetInfo.modelType = netInfo.m_strModelType;
                smNetInfo.password = string.IsNullOrEmpty(netInfo.m_strPassword) == true ? "" : netInfo.m_strPassword;

                // The ports are cast to uint without a range check.
                smNetInfo.portList.httpPort = (uint)netInfo.GetPort(ADDRESS_TYPE.HTTP);
                smNetInfo.portList.httpsPort = (uint)netInfo.GetPort(ADDRESS_TYPE.HTTPS);
                smNetInfo.portList.rtspPort = (uint)netInfo.GetPort(ADDRESS_TYPE.RTSP);
                smNetInfo.portList.tcpPort = (uint)netInfo.GetPort(ADDRESS_TYPE.TCP);
                smNetInfo.portList.wanPort = (uint)netInfo.GetPort(ADDRESS_TYPE.WAN);

                smNetInfo.useDdns = netInfo.m_bUseDdns;
                smNetInfo.useSSL = netInfo.m_bUseSSL;
                smNetInfo.vendorName = netInfo.m_strVendorName;
                smNetInfo.version = netInfo.m_strVersion;
                // The three extra passwords are read by fixed index, so m_arrAdditionalPassword
                // must be non-null and have at least three elements, or this throws.
                smNetInfo.additionalPasswordList.password1 = netInfo.m_arrAdditionalPassword[0];
                smNetInfo.additionalPasswordList.password2 = netInfo.m_arrAdditionalPassword[1];
                smNetInfo.additionalPasswordList.password3 = netInfo.m_arrAdditionalPassword[2];

            }

            return smNetInfo;
        }

        /// <summary>
        /// Copies the time zone's biases and daylight-saving start and end into SmTimeZone. Returns
        /// null for null input.
        /// </summary>
        SmTimeZone ConvertTimeZone(TimeZoneInfo2 timeZone)
        {
            SmTimeZone smTimezone = null;

            if (timeZone != null)
            {
                smTimezone = new SmTimeZone();

                // The daylight bias goes to bias, while the standard bias from GetBias goes to gmt
                // below.
                smTimezone.bias = timeZone.GetDaylightBias();
                smTimezone.startDst = timeZone.GetDSTStart();
                smTimezone.endDst = timeZone.GetDSTEnd();
 
                // Any positive value from UseDaylightSavingTime counts as true. Zero or a negative
                // value counts as false.
                smTimezone.useDst = timeZone.UseDaylightSavingTime() > 0 ? true : false;
                smTimezone.gmt = timeZone.GetBias();
            }
            return smTimezone;
        }

        /// <summary>
        /// Maps three SNMP disk status strings to one MONITORING_DISK_STATUS. The arguments are the
        /// check string, the full string and the fail string, in that order. Matching is exact and
        /// case-sensitive, and some values are accepted in both hyphen and space spelling. Any
        /// combination not listed below stays 0.
        /// </summary>
        MONITORING_DISK_STATUS ConvertMonitoringDiskStatus(string strHddCheck, string strHddFullStatus, string strHddFailStatus)
        {
            MONITORING_DISK_STATUS eStatus = 0;

            // Not-installed is checked first and wins over everything else. Only the full-status
            // string accepts the spaced "NOT INSTALLED" spelling.
            if ((strHddCheck == "NOT-INSTALLED") ||
                (strHddFailStatus == "NOT-INSTALLED") ||
                (strHddFullStatus == "NOT-INSTALLED") || (strHddFullStatus == "NOT INSTALLED"))
            {

                eStatus = MONITORING_DISK_STATUS.NO_DISK; // 결과 값 0이 된다.

            }

            else
            {

                // When the fail status is NORMAL, the full status decides the result. For example,
                // ("X", "NOT FULL", "NORMAL") gives GOOD, and ("X", "FULL", "NORMAL") gives FULL.
                if (strHddFailStatus == "NORMAL")
                {

                    if ((strHddFullStatus == "NOT-FULL") || (strHddFullStatus == "NOT FULL"))
                    {

                        eStatus = MONITORING_DISK_STATUS.GOOD;

                    }

                    else if (strHddFullStatus == "FULL")
                    {

                        eStatus = MONITORING_DISK_STATUS.FULL;

                    }

                    else if ((strHddFullStatus == "UNDER-RAID") || (strHddFullStatus == "UNDER RAID"))
                    {

                        eStatus = MONITORING_DISK_STATUS.UNDER_RAID;

                    }

                }


                else if (strHddFailStatus == "FAIL")
                {

                    // FAIL ignores the full status entirely.
                    eStatus = MONITORING_DISK_STATUS.FAIL;

                }


                else if ((strHddFailStatus == "UNDER-RAID") || (strHddFailStatus == "UNDER RAID"))
                {

                    // While the fail status reports a RAID state, a full disk still reports FULL,
                    // and both not-full and RAID full statuses report UNDER_RAID.
                    if ((strHddFullStatus == "NOT-FULL") || (strHddFullStatus == "UNDER-RAID") || (strHddFullStatus == "NOT FULL") || (strHddFullStatus == "UNDER RAID"))
                    {

                        eStatus = MONITORING_DISK_STATUS.UNDER_RAID;

                    }

                    else if (strHddFullStatus == "FULL")
                    {

                        eStatus = MONITORING_DISK_STATUS.FULL;

                    }

                }

            }

            // An unrecognised string, such as a different letter case, ends here with the initial
            // 0.
            return eStatus;
        }

        /// <summary>
        /// Reduces a 64-bit entity status to one unit status, with the same priority as the inline
        /// checks in ConvertDashboardData. Later flags overwrite earlier ones, so EVENT_DETECTED
        /// beats REC_PAUSED, which beats RECORDING, which beats CONNECTED. For example,
        /// CONNECTED|REC_PAUSED gives REC_PAUSED.
        /// </summary>
        MONITORING_UNIT_STATUS ConvertMonitoringUnitStatus(UInt64 unitStatus)
        {
            MONITORING_UNIT_STATUS smStatus = (MONITORING_UNIT_STATUS)0;
            if ((unitStatus & (UInt64)ENTITY_STATUS.CONNECTED) == (UInt64)ENTITY_STATUS.CONNECTED)
            {
                smStatus = MONITORING_UNIT_STATUS.CONNECTED;
            }

            if ((unitStatus & (UInt64)ENTITY_STATUS.RECORDING) == (UInt64)ENTITY_STATUS.RECORDING)
            {
                smStatus = MONITORING_UNIT_STATUS.RECORDING;
            }

            if ((unitStatus & (UInt64)ENTITY_STATUS.REC_PAUSED) == (UInt64)ENTITY_STATUS.REC_PAUSED)
            {
                smStatus = MONITORING_UNIT_STATUS.REC_PAUSED;
            }

            if ((unitStatus & (UInt64)ENTITY_STATUS.EVENT_DETECTED) == (UInt64)ENTITY_STATUS.EVENT_DETECTED)
            {
                smStatus = MONITORING_UNIT_STATUS.EVENT_DETECTED;
            }

            return smStatus;
        }

        /// <summary>
        /// Parses an NVR size string into whole gigabytes, truncated toward zero. "2TB" gives 2048,
        /// "1.5TB" gives 1536, "500GB" gives 500, and "512MB" gives 0 because 0.5 truncates. Null,
        /// empty, "NOT-INSTALLED" or a string with no TB, GB or MB suffix gives 0.
        /// </summary>
        private Int32 ConvertNvrSnmpHddSize(string strHddSize)
        {
            Int32 nHddSize = 0;


            // Only the exact hyphenated "NOT-INSTALLED" is excluded here. Any other text reaches
            // the parsing below.
            if ((string.IsNullOrEmpty(strHddSize) == false) && (strHddSize != "NOT-INSTALLED"))
            {
                strHddSize = strHddSize.ToUpper();

                if (strHddSize.Contains("TB"))
                {
                    strHddSize = strHddSize.Substring(0, strHddSize.IndexOf("TB"));
                    nHddSize = (Int32)(Convert.ToDouble(strHddSize) * 1024);
                }

                else if (strHddSize.Contains("GB"))
                {
                    strHddSize = strHddSize.Substring(0, strHddSize.IndexOf("GB"));
                    nHddSize = (Int32)Convert.ToDouble(strHddSize);
                }

                else if (strHddSize.Contains("MB"))
                {
                    strHddSize = strHddSize.Substring(0, strHddSize.IndexOf("MB"));
                    // 0.0009765625 is 1/1024, which turns megabytes into gigabytes. For example,
                    // 2048MB gives 2.
                    nHddSize = (Int32)(Convert.ToDouble(strHddSize) * 0.0009765625);
                }
            }

            else
                nHddSize = 0;

            return nHddSize;
        }

        /// <summary>
        /// Same conversion as ConvertNvrSnmpHddSize, but for DVR strings that use single-letter
        /// units. "2T" gives 2048, "931.5G" gives 931, and "1024M" gives 1. A string with no T, G
        /// or M gives 0.
        /// </summary>
        private Int32 ConvertDvrSnmpHddSize(string strHddSize)
        {
            Int32 nHddSize = 0;


            if ((string.IsNullOrEmpty(strHddSize) == false) && (strHddSize != "NOT-INSTALLED"))
            {
                strHddSize = strHddSize.ToUpper();

                // The text is uppercased first, so "2t" also matches. T is tested before G and M,
                // so the first T anywhere in the string decides the unit.
                if (strHddSize.Contains("T"))
                {
                    strHddSize = strHddSize.Substring(0, strHddSize.IndexOf("T"));
                    nHddSize = (Int32)(Convert.ToDouble(strHddSize) * 1024);
                }

                else if (strHddSize.Contains("G"))
                {
                    strHddSize = strHddSize.Substring(0, strHddSize.IndexOf("G"));
                    nHddSize = (Int32)Convert.ToDouble(strHddSize);
                }

                else if (strHddSize.Contains("M"))
                {
                    strHddSize = strHddSize.Substring(0, strHddSize.IndexOf("M"));
                    // Megabytes are scaled by 1/1024, and the Int32 cast then truncates, so values
                    // under 1024M give 0.
                    nHddSize = (Int32)(Convert.ToDouble(strHddSize) * 0.0009765625);
                }
            }

            else
                nHddSize = 0;

            return nHddSize;
        }

        /// <summary>
        /// The body is empty, so disposing releases nothing. A derived class can override this to
        /// add cleanup.
        /// </summary>
        protected virtual void Dispose(Boolean b)
        {
        }

        /// <summary>
        /// Follows the usual dispose pattern. It calls the virtual overload with true, and
        /// GC.SuppressFinalize then tells the runtime not to run a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
