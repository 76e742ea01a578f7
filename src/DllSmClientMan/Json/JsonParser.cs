/*
 * Turns JSON payloads into client-side model objects and copies server-assigned Guids onto objects
 * the caller already holds. Each public method deserializes one payload with Newtonsoft.Json
 * through the shared settings. It then either builds new objects (components, a management server,
 * schedules, talk files, a license, Guid lists) or updates existing ones. The Match methods link
 * records through the OID kept in each object's temp parameters. ConvertComponent and
 * ConvertChannelEntity record that OID, plus the parent's OID, so a later match can find the
 * object. Most methods return null or false when the text is empty or the root fails to
 * deserialize.
 */
using System;
using System.Collections.Generic;

using System.IO;
using Newtonsoft.Json;

using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using CommonLib.Control;
using DataCenterLib;
using LogLib;


/////////////////////////////////////////////////////////
namespace DllSmClientMan
{
    #region class: JsonParser
    //-------------------------------------
    // JsonParser
    //
    partial class JsonParser : IDisposable
    {
        /// <summary>
        /// Shared by every DeserializeObject call in this class, so changing it after construction
        /// changes how all later payloads are read.
        /// </summary>
        public JsonSerializerSettings m_JsonSerializerSettings;

        //-------------------------------------
        // Constructor
        //
        public JsonParser()
        {
            // Created once and reused for every parse, rather than building settings on each call.
            m_JsonSerializerSettings = new JsonSerializerSettings();
            // With Ignore, a JSON null leaves the target property at its default value instead of
            // assigning null to it.
            m_JsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
        }



        //-------------------------------------
        // Match
        //
        void Match()
        {
        }


        //-------------------------------------
        // Match component uuid
        //
        public bool MatchComponentUuid(string json, ref BaseComponent component)
        {
            // Stays false unless the JSON record and the component refer to the same OID.
            bool bResult = false;

            // deserialize
            SmComponentMinimum minimum = JsonConvert.DeserializeObject<SmComponentMinimum>(json, m_JsonSerializerSettings);


            // Check
            if(minimum == null)
            {
                // A "null" payload deserializes to null. It is rejected here before its fields are
                // read.
                return bResult;
            }

            // The component can only be matched if it already carries an OID in its temp
            // parameters, and that OID must equal the one in the JSON. Otherwise it is left
            // untouched and false is returned.
            if(component.m_lstTempParam.ContainsKey(TEMP_PARAM_KEY.OID) == false ||
                (component.m_lstTempParam[TEMP_PARAM_KEY.OID]).Equals(minimum.oid) == false)
            {
                // Nothing has been written to the component at this point, so a failed match has
                // no side effects.
                return bResult;
            }
            
            // Set Uuid
            component.Uuid = Guid.Parse(minimum.guid);

            // Set CreateTime
            component.CreateTime = (long)minimum.createTime;

            
            // Return
            bResult = true;
            // True means the Uuid and CreateTime now come from the JSON. A malformed guid string
            // makes Guid.Parse throw before this point, leaving Uuid unchanged.
            return bResult;
        }

        //-------------------------------------
        // Match channel uuid
        //
        public bool MatchChannelsUuid(string json, Dictionary<BaseChannel, List<BaseEntity>> lstChannelInfo, BaseUnit parentUnit)
        {
            // Becomes true once any JSON channel matches any local channel. A partial match still
            // returns true.
            bool bResult = false;

            // deserialize
            List<SmChannelMinimum> smChannelsMinimums = JsonConvert.DeserializeObject<List<SmChannelMinimum>>(json, m_JsonSerializerSettings);

            // Check
            if(smChannelsMinimums == null)
            {
                // A null root means nothing was matched, so the dictionary is left as it was.
                return bResult;
            }



            // Iterate channels
            foreach(var smChannelMinimum in smChannelsMinimums)
            {
                // Each JSON channel is compared against every local channel. If two local channels
                // share an OID, both receive the same Uuid.
                foreach(var iterChannelInfo in lstChannelInfo)
                {
                    // The dictionary key is the local channel to update, and its value holds the
                    // local entities that belong to it.
                    BaseChannel					channel		= iterChannelInfo.Key;
                    // Only these entities are searched for matches with the JSON entities of this
                    // channel.
                    List<BaseEntity>			lstEntity	= iterChannelInfo.Value;

                    // A channel without a stored OID, or with a different one, is skipped for this
                    // JSON record.
                    if(channel.m_lstTempParam.ContainsKey(TEMP_PARAM_KEY.OID) == false ||
                        channel.m_lstTempParam[TEMP_PARAM_KEY.OID].Equals(smChannelMinimum.oid) == false)
                    {
                        // Moves on to the next local channel. The JSON channel may still match a
                        // later key.
                        continue;
                    }


                    // Uuid matched
                    //
                    // Set parent uuid
                    channel.ParentUuid = parentUnit.Uuid;

                    // Set channel uuid
                    channel.Uuid = Guid.Parse(smChannelMinimum.guid);

                    // Set CreateTime
                    channel.CreateTime = (long)smChannelMinimum.createTime;


                    // Profiles are only stamped when the runtime type is exactly CameraEx. A
                    // subclass of CameraEx fails this GetType comparison.
                    if(channel.ChannelType == CHANNEL_TYPE.CAM && 
                        channel.GetType() == typeof(CameraEx))
                    {
                        // channel.Uuid was assigned above, so the profiles receive the new server
                        // Guid rather than the old one.
                        List<VideoProfileInfo>			lstVideoProfileInfo = ((CameraEx)channel).GetAllVideoProfileInfos();
                        // A camera that returns no profile list skips this step; nothing else
                        // depends on it.
                        if(lstVideoProfileInfo != null)
                        {
                            // Every video profile of the camera points back to the camera's Uuid
                            // after this loop.
                            foreach(VideoProfileInfo iterVideoProfileInfo in lstVideoProfileInfo)
                            {
                                // Keeps profile-to-camera links consistent with the Guid just
                                // parsed from the JSON.
                                iterVideoProfileInfo.m_nCamUuid		= channel.Uuid;
                            }
                        }
                    }

                    // Iterate channel entities
                    foreach(var smChannelEntity in smChannelMinimum.entities)
                    {
                        // Iterate List<BaseEntity>
                        foreach(var tempEntity in lstEntity)
                        {
                            // A JSON entity matches the first local entity of this channel that
                            // carries the same OID.
                            if(tempEntity.m_lstTempParam.ContainsKey(TEMP_PARAM_KEY.OID) == false ||
                                (tempEntity.m_lstTempParam[TEMP_PARAM_KEY.OID]).Equals(smChannelEntity.oid) == false)
                            {
                                // Entities without an OID, or with another OID, stay unmatched and
                                // keep their old Uuid.
                                continue;
                            }


                            // Uuid matched
                            //
                            // Set entity uuid
                            tempEntity.Uuid = Guid.Parse(smChannelEntity.guid);


                            // Set parent uuid
                            tempEntity.ParentUuid = channel.Uuid;


                            // Set Lut of entity
                            channel.m_lstEntity.Add(tempEntity.Uuid, tempEntity.Type);
                            // Stops at the first match, so one JSON entity updates at most one
                            // local entity.
                            break;
                        }
                    }


                    
                    // return true
                    bResult = true;
                }
            }

            // For example, with three JSON channels of which only one OID exists locally, that one
            // channel is updated and true is returned.
            return bResult;
        }

        //-------------------------------------
        // Convert component information list
        //
        public bool ConvertChannelList(string json, ref List<Guid> lstChannelUuid)
        {
            // Stays false only when the payload cannot be deserialized into a list.
            bool bResult = false;

            // deserialize
            List<SmChannelMinimum> smChannelList = JsonConvert.DeserializeObject<List<SmChannelMinimum>>(json, m_JsonSerializerSettings);


            // Check
            if(smChannelList == null)
            {
                // The caller's list is not changed when the root is null.
                return bResult;
            }

            // Return
            bResult = true;

            // Convert component information
            foreach(var smChannelElem in smChannelList)
            {
                // Guid
                Guid	channelUuid = Guid.Parse(smChannelElem.guid);

                // Add list
                lstChannelUuid.Add(channelUuid);
            }

            // Guids are appended to whatever the caller's list already holds, in JSON order. An
            // empty JSON array still returns true with nothing added.
            return bResult;
        }

        //-------------------------------------
        // Convert component hierarchy
        //
        public BaseComponent ConvertComponentHierarchy(string json)
        {
            return null;
        }

        //-------------------------------------
        // Convert management server
        //
        public ManagementServer ConvertManagementServer(string json)
        {
            // Remains null for an empty string or an unparseable root, so callers must check for
            // null.
            ManagementServer	mgmtServer		= null;

            // Rejects null and "" before deserializing.
            if(String.IsNullOrEmpty(json))
            {
                // test json string empty
                return mgmtServer;
            }
            


            // deserialize
            SmMgmtServer smMgmtServer = JsonConvert.DeserializeObject<SmMgmtServer>(json, m_JsonSerializerSettings);

            // check
            if(smMgmtServer == null)
            {
                // A "null" JSON literal ends up here and also yields null.
                return mgmtServer;
            }



            // Basic infomation
            mgmtServer = new ManagementServer(Guid.Empty, Guid.Empty);

            // Uuid
            mgmtServer.Uuid = Guid.Parse(smMgmtServer.UID);

            // Description
            mgmtServer.Description = smMgmtServer.Description;

            // Event discard duration
            mgmtServer.m_nEventDiscardDuration = (int)smMgmtServer.EventDiscardDuration;

            // Log expire day
            mgmtServer.m_nLogExpireDay = (int)smMgmtServer.LogExpireDay;

            // Name
            mgmtServer.Name = smMgmtServer.Name;

            // NameExt
            mgmtServer.Name2 = smMgmtServer.NameExt;

            // Any positive change period turns password expiry on. Zero or less leaves it off.
            mgmtServer.m_bExpirePassword = smMgmtServer.PasswordChangePeriod > 0;

            // SM OID
            mgmtServer.m_lstTempParam.Add(TEMP_PARAM_KEY.OID, smMgmtServer.SystemManagerOID);

            // Type
            mgmtServer.ChannelType = CHANNEL_TYPE.MGMT_SERVER;

            // Version
            mgmtServer.NetInfo.m_strVersion = smMgmtServer.Version;

            // The object's ChannelType is always MGMT_SERVER, whatever the payload says.
            return mgmtServer;
        }

        //-------------------------------------
        // Convert component
        //
        public BaseComponent ConvertComponent(string json, BaseUnit	parentUnit)
        {
            // deserialize
            SmComponent smComponent = JsonConvert.DeserializeObject<SmComponent>(json, m_JsonSerializerSettings);

            //
            BaseComponent	component = null;
            // For a null root the method returns null without reading parentUnit.
            if(smComponent != null )
            {
                // The numeric type chooses the concrete class. Only media gateways and recorders
                // get a subclass with extra fields.
                switch(smComponent.type)
                {
                    // Media gateway: copies the transcoder limits, enable flag and license flag.
                    // The usage limits are cast to int.
                    case (ulong)CHANNEL_TYPE.MEDIA_GATEWAY:
                        {
                            // The constructor receives the Guid from the JSON and an empty parent.
                            // The parent is set further down.
                            component						= new MediaGateway(Guid.Parse(smComponent.guid), Guid.Empty);
                            ((MediaGateway)component).m_nMaxCpuUsage = (int)smComponent.transcoderMaxCpuUsage;
                            ((MediaGateway)component).m_nMaxMemoryUsage = (int)smComponent.transcoderMaxMemoryUsage;
                            ((MediaGateway)component).m_bUseTranscoder = smComponent.transcoderEnable;
                            ((MediaGateway)component).m_bTranscoderLicense = smComponent.transcoderLicense;
                            // Control then continues to the common field mapping after the switch.
                            break;
                        }
                    // Recorder: the numeric recorderType is cast to RECORDER_TYPE when the object
                    // is constructed.
                    case (ulong)CHANNEL_TYPE.RECORDER:
                        {
                            // Configurable and UserAuthorityKey are copied only for recorders.
                            component = new Recorder(Guid.Parse(smComponent.guid), Guid.Empty, (RECORDER_TYPE)smComponent.recorderType);
                            ((Recorder)component).Configurable = smComponent.configurable;
                            ((Recorder)component).UserAuthorityKey = smComponent.userAuthorityKey;

                            // Falls through to the shared assignments below.
                            break;
                        }
                    // Every other type becomes a plain BaseComponent, with the numeric type cast
                    // to CHANNEL_TYPE.
                    default:
                        // A type that matches no CHANNEL_TYPE member is still cast and stored as a
                        // raw value.
                        component			= new BaseComponent(Guid.Parse(smComponent.guid), Guid.Empty, (CHANNEL_TYPE)smComponent.type);
                        break;

                }

                // The fields from here on apply to all three branches.
                component.Capability = (ENTITY_CAPABILITY)smComponent.capability;
                // Description, disable flag and extension come straight from the JSON record.
                component.Description = smComponent.description;
                // Copied as-is with no validation.
                component.Disable = smComponent.disable;
                // Copied as-is with no validation.
                component.Extension = smComponent.extension;
                
                // Uuid
                component.Uuid = Guid.Parse(smComponent.guid);

                // Parent Uuid
                component.ParentUuid = parentUnit.Uuid;

                // The name is copied without change.
                component.Name = smComponent.name;
                
                // The second name is copied without change.
                component.Name2 = smComponent.name2;
                // Returns null when the JSON has no networkInfo section.
                component.NetInfo = ConvertNetworkInformation(smComponent.networkInfo);

                // The component's own OID is stored so match calls can find it later.
                component.m_lstTempParam.Add(TEMP_PARAM_KEY.OID, smComponent.oid);

                // Ordering and peer address are copied without change.
                component.Order = smComponent.ordering;
                // Copied as-is with no validation.
                component.PeerAddress = smComponent.peerAddress;

                // Set SM OID on TempParam
                if(parentUnit.m_lstTempParam.ContainsKey(TEMP_PARAM_KEY.OID) == true)
                {
                    // Copies the parent's OID under PARENT_OID, so the component keeps the OID of
                    // the unit it came from.
                    component.m_lstTempParam.Add(TEMP_PARAM_KEY.PARENT_OID, parentUnit.m_lstTempParam[TEMP_PARAM_KEY.OID]);
                }


                // Null when the JSON has no timeZone section.
                component.m_TimeZone = ConvertTimeZone(smComponent.timeZone);

                // Sets the type a second time after construction, so the stored value always
                // equals the JSON type.
                component.ChannelType = (CHANNEL_TYPE)smComponent.type;
                // createTime is cast to long.
                component.CreateTime = (long)smComponent.createTime;
            }
            

            // Return
            return component;
        }



        //-------------------------------------
        // Convert component id list
        //
        public List<Guid> ConvertComponentList(string json, CHANNEL_TYPE nType)
        {
            // Null, not an empty list, signals an empty or unparseable payload.
            List<Guid>		lstComponentUuid		= null;
                    
            // Rejects null and "" before deserializing.
            if(String.IsNullOrEmpty(json))
            {
                // test json string empty
                return lstComponentUuid;
            }

            // deserialize
            List<SmComponentMinimum> smComponentList = JsonConvert.DeserializeObject<List<SmComponentMinimum>>(json, m_JsonSerializerSettings);


            // Check
            if(smComponentList == null)
            {
                // A null root also returns null.
                return lstComponentUuid;
            }


            // From here on a list is always returned, even if the filter removes every item.
            lstComponentUuid = new List<Guid>();



            // Convert component
            foreach(var smComponent in smComponentList)
            {
                // Filter component by type
                if((nType != CHANNEL_TYPE.NONE) && (smComponent.type != (ulong)nType))
                {
                    // The filtered record is skipped entirely, including its guid.
                    continue;
                }


                // Uuid
                lstComponentUuid.Add(Guid.Parse(smComponent.guid));
            }


            return lstComponentUuid;
        }


        //-------------------------------------
        // Convert
        //
        public Dictionary<uint, List<Guid>> ConvertEventFilter(string json)
        {
            // Reused across loop passes. TryGetValue resets it to null whenever a type is not yet
            // a key.
            List<Guid>		lstTempUuid		= null;
            // Maps each event type to its source Guids. It is always returned, even after an
            // exception.
            Dictionary<uint, List<Guid>>	lstEventTypeAndSource	= new Dictionary<uint,List<Guid>>();

            // Any failure, such as a null root or a missing Event list, is logged. Whatever was
            // gathered before the failure is then returned.
            try
            {
                // A null result makes the foreach below throw, which the catch turns into an empty
                // dictionary.
                SmInterestingEvent interestingEvents = JsonConvert.DeserializeObject<SmInterestingEvent>(json, m_JsonSerializerSettings);

                // Sources of the same event type are grouped into one list, in JSON order.
                foreach(var smEvent in interestingEvents.Event)
                {
                    // On a miss the out parameter is set to null, which selects the first-seen
                    // branch below.
                    lstEventTypeAndSource.TryGetValue((uint)smEvent.Type, out lstTempUuid);

                    // This type appears for the first time in the payload.
                    if(lstTempUuid == null)
                    {
                        // A new list is created for a type that is not yet a key.
                        lstTempUuid = new List<Guid>();
                        Guid	tempSourceGuid = new Guid();

                        // A source that is not a valid Guid is dropped, but its type still gets a
                        // key.
                        if(Guid.TryParse(smEvent.Source, out tempSourceGuid))
                        {
                            lstTempUuid.Add(tempSourceGuid);
                        }

                        // For example, type 5 with source "abc" adds key 5 with an empty list.
                        lstEventTypeAndSource.Add((uint)smEvent.Type, lstTempUuid);
                    }
                    else
                    {
                        // key already exists
                        Guid	tempSourceGuid = new Guid();

                        // Later sources for the same type are appended to the list already stored.
                        if(Guid.TryParse(smEvent.Source, out tempSourceGuid))
                        {
                            // Duplicate sources are not removed; the same Guid can appear twice.
                            lstTempUuid.Add(tempSourceGuid);
                        }
                    }
                }            
            }
            catch(Exception e)
            {
                // Only the message is logged. The exception is not rethrown.
                LogManager.OutputDebugString(string.Format("[EXCEPTION] JsonParser::ConvertEventFilter  : [{0}] ", e.Message));
            }

            // Keys follow the event type values in the JSON, cast to uint.
            return lstEventTypeAndSource;
        }

        //-------------------------------------
        // ConvertComponentRegisterResult
        //
        public Guid ConvertComponentRegisterResult(string json)
        {
            // Stays Guid.Empty when the result, its UID, or the parse is missing or fails.
            Guid			ret						= Guid.Empty;

            // deserialize
            SmComponentRegisterResult smComponentRegisterResult = JsonConvert.DeserializeObject<SmComponentRegisterResult>(json, m_JsonSerializerSettings);

            //
            if(smComponentRegisterResult != null)
            {
                // An absent or empty UID skips parsing.
                if(!String.IsNullOrEmpty(smComponentRegisterResult.UID))
                {
                    // TryParse sets ret to Guid.Empty on failure, so no exception reaches the
                    // caller.
                    Guid.TryParse(smComponentRegisterResult.UID, out ret);
                }

            }

            // Callers can test the result against Guid.Empty to detect a failed registration.
            return ret;
        }

        //-------------------------------------
        // Convert schedule
        //
        public List<ScheduleInfo>	ConvertSchedule(string json)
        {
            // Null means the payload was empty or could not be deserialized.
            List<ScheduleInfo>	scheduleInfos	= null;
            ScheduleInfo		scheduleInfo;

            // Rejects null and "" before deserializing.
            if(String.IsNullOrEmpty(json))
            {
                // test json string empty
                return scheduleInfos;
            }


            // deserialize
            SmScheduleList smScheduleList = JsonConvert.DeserializeObject<SmScheduleList>(json, m_JsonSerializerSettings);

            // check
            if(smScheduleList == null)
            {
                // A "null" root also yields null.
                return scheduleInfos;
            }


            // An empty list is returned if the payload has neither a holiday schedule nor a
            // schedule list.
            scheduleInfos = new List<ScheduleInfo>();

            // Get holiday
            if(smScheduleList.HolidaySchedule != null)
            {
                // When present, the holiday schedule is always the first element of the result.
                scheduleInfo = new ScheduleInfo();

                // Uuid
                Guid		tempUuid;
                // An empty UID becomes Guid.Empty. A non-empty but malformed one makes Guid.Parse
                // throw.
                if(!String.IsNullOrEmpty(smScheduleList.HolidaySchedule.UID))
                {
                    tempUuid = Guid.Parse(smScheduleList.HolidaySchedule.UID);
                }
                else
                {
                    tempUuid = Guid.Empty;
                }
                // The parsed Guid, or Guid.Empty, becomes the schedule's Uuid.
                scheduleInfo.Uuid = tempUuid;

                // Parent Uuid
                Guid		tempParentUuid;
                // The parent UID follows the same empty-or-parse rule as UID.
                if(!String.IsNullOrEmpty(smScheduleList.HolidaySchedule.ParentUID))
                {
                    tempParentUuid = Guid.Parse(smScheduleList.HolidaySchedule.ParentUID);
                }
                else
                {
                    tempParentUuid = Guid.Empty;
                }
                // The parsed parent Guid, or Guid.Empty, is stored here.
                scheduleInfo.ParentUuid = tempParentUuid;

                // Name
                scheduleInfo.Name = smScheduleList.HolidaySchedule.Name;

                // Description
                scheduleInfo.Description = smScheduleList.HolidaySchedule.Description;

                // Time cycle
                scheduleInfo.m_nTimeCycle = (ScheduleInfo.TIME_CYCLE)smScheduleList.HolidaySchedule.ScheduleType;

                // Use Holidya
                scheduleInfo.m_bUseHolidaySchedule = smScheduleList.HolidaySchedule.UseHoliday;

                // Convert schedule date infomation
                ConvertScheduleDateInfo(true, scheduleInfo, smScheduleList.HolidaySchedule.ScheduleObject, scheduleInfo.m_nTimeCycle);

                // The holiday schedule goes in ahead of the regular schedules.
                scheduleInfos.Add(scheduleInfo);
            }


            // Get schedule
            List<SmSchedule> lstSchedule = smScheduleList.Schedule;
            // A missing schedule list leaves only the holiday entry, if one exists.
            if(lstSchedule != null)
            {
                // Regular schedules are added in JSON order after any holiday entry.
                foreach(var smSchedule in lstSchedule)
                {
                    // A new info object is created for each schedule, so entries never share
                    // state.
                    scheduleInfo = new ScheduleInfo();

                    // Uuid
                    Guid			tempUuid;
                    // An empty UID becomes Guid.Empty; a malformed one throws.
                    if(!String.IsNullOrEmpty(smSchedule.UID))
                    {
                        tempUuid = Guid.Parse(smSchedule.UID);
                    }
                    else
                    {
                        // Guid.Empty is used when no UID is given.
                        tempUuid = Guid.Empty;
                    }
                    // The resulting Guid becomes the schedule's Uuid.
                    scheduleInfo.Uuid = tempUuid;

                    // Parent Uuid
                    Guid			tempParentUuid;
                    // The same rule applies to the parent UID.
                    if(!String.IsNullOrEmpty(smSchedule.ParentUID))
                    {
                        tempParentUuid = Guid.Parse(smSchedule.ParentUID);
                    }
                    else
                    {
                        // Guid.Empty is used when no parent UID is given.
                        tempParentUuid = Guid.Empty;
                    }
                    // The resulting Guid becomes the schedule's parent Uuid.
                    scheduleInfo.ParentUuid = tempParentUuid;


                    // Name
                    scheduleInfo.Name = smSchedule.Name;

                    // Description
                    scheduleInfo.Description = smSchedule.Description;

                    // Time cycle
                    scheduleInfo.m_nTimeCycle = (ScheduleInfo.TIME_CYCLE)smSchedule.ScheduleType;

                    // Use Holidya
                    scheduleInfo.m_bUseHolidaySchedule = smSchedule.UseHoliday;

                    // Convert schedule date information
                    List<SmScheduleObject>			lstScheduleObj = smSchedule.ScheduleObject;
                    // A schedule without date objects is still added, with no date information
                    // converted.
                    if(lstScheduleObj != null)
                    {
                        // False marks this as a regular schedule.
                        ConvertScheduleDateInfo(false, scheduleInfo, lstScheduleObj, scheduleInfo.m_nTimeCycle);
                    }

                    // The schedule is added whether or not it had date objects.
                    scheduleInfos.Add(scheduleInfo);
                }
            }

            // The holiday schedule, if any, is at index 0, followed by the regular schedules.
            return scheduleInfos;
        }

        //-------------------------------------
        // Convert login session
        //
        public string ConvertLoginSession(string json)
        {
            // Null is returned for empty input, a null root, or a response without SessionId.
            string		sessionId		= null;

            // Rejects null and "" before deserializing.
            if(String.IsNullOrEmpty(json))
            {
                // test json string empty
                return sessionId;
            }

            // deserialize
            SmLoginResponse smLoginResponse = JsonConvert.DeserializeObject<SmLoginResponse>(json, m_JsonSerializerSettings);

            // Check
            if(smLoginResponse != null)
            {
                // The session id string is returned exactly as received.
                sessionId = smLoginResponse.SessionId;
            }

            // Callers must treat null as a failed login parse.
            return sessionId;
        }

        //-------------------------------------
        // Convert talk file information
        //
        public List<TalkFileInfo> ConvertTalkFileInfoList(string json)
        {
            // Null covers empty input, a null root, or a missing FileInfo list.
            List<TalkFileInfo>	talkFiles		= null;
            TalkFileInfo		talkFileInfo;

            // Rejects null and "" before deserializing.
            if(String.IsNullOrEmpty(json))
            {
                // Null for empty input.
                return talkFiles;
            }


            // The result is checked for null, along with its FileInfo list, before the loop.
            SmFileInfoList smFileInfoList = JsonConvert.DeserializeObject<SmFileInfoList>(json, m_JsonSerializerSettings);
            // Both the root and its list must exist before any entry is read.
            if(smFileInfoList == null || smFileInfoList.FileInfo == null)
            {
                // Null when either level is missing.
                return talkFiles;
            }


            // An empty FileInfo array gives an empty, non-null list.
            talkFiles = new List<TalkFileInfo>();
            foreach(var smFileInfo in smFileInfoList.FileInfo)
            {
                // A new entry is created for each file, in JSON order.
                talkFileInfo = new TalkFileInfo();
                // Index, revision and size are cast to int.
                talkFileInfo.m_nIndex = (int)smFileInfo.Index;
                talkFileInfo.m_nRev = (int)smFileInfo.revision;
                talkFileInfo.m_nFileSize = (int)smFileInfo.FileSize;
                talkFileInfo.m_strFileName = smFileInfo.FileName;
                // Joins index, revision and file name, for example 3, 2 and "a.wav" give
                // "3_2_a.wav". A new revision of the same file therefore gets a new name.
                talkFileInfo.m_strUniqueName = string.Format("{0}_{1}_{2}", smFileInfo.Index, smFileInfo.revision, smFileInfo.FileName);

                // The entry is added in the same order as the JSON.
                talkFiles.Add(talkFileInfo);
            }

            // One entry per JSON file record.
            return talkFiles;
        }

        //-------------------------------------
        // Convert License Information
        //
        public License ConvertLicenseInfo(string json)
        {
            // Null for empty input or a null root. Otherwise a single License holds every key.
            License				license				= null;
            License.KeyInfo		keyInfElem;


            // Rejects null and "" before deserializing.
            if(String.IsNullOrEmpty(json))
            {
                // Null when there is no input.
                return license;
            }


            // A non-null root always produces a License, even one with no keys.
            SmLicenseKeyInfoList smLicenseKeyInfoList = JsonConvert.DeserializeObject<SmLicenseKeyInfoList>(json, m_JsonSerializerSettings);
        
            // From here on a License object is returned.
            if(smLicenseKeyInfoList != null)
            {
                // Create license info
                license = new License();

                // Create list
                if(license.lstKeyInfo == null)
                {
                    // The key list is created here if the new License has none.
                    license.lstKeyInfo = new List<License.KeyInfo>();
                }


                // Each JSON key becomes one KeyInfo, in the same order.
                foreach(var iterSmLicenseKey in smLicenseKeyInfoList.License)
                {
                    // Uuid
                    Guid	tempUuid;
                    // An empty UID becomes Guid.Empty; a malformed one throws.
                    if(!String.IsNullOrEmpty(iterSmLicenseKey.UID))
                    {
                        tempUuid = Guid.Parse(iterSmLicenseKey.UID);
                    }
                    else
                    {
                        // Guid.Empty is used when the key has no UID.
                        tempUuid = Guid.Empty;
                    }
                    // Reassigned for every key, so after the loop the License carries the UID of
                    // the last key.
                    license.Uuid = tempUuid;

                    // KeyInfo
                    keyInfElem = new License.KeyInfo();

                    // Activation
                    keyInfElem.bActivation = iterSmLicenseKey.Activate == 1;

                    // LicenId
                    keyInfElem.strLicenseID = iterSmLicenseKey.LicenseID;

                    // Product Name
                    keyInfElem.strProductName = iterSmLicenseKey.ProductName;

                    // Server Name
                    keyInfElem.strSeverName = iterSmLicenseKey.ServerName;

                    // Add keyinfo element
                    license.lstKeyInfo.Add(keyInfElem);
                }
            }

            // Null only for empty input or a null root.
            return license;

        }


        //-------------------------------------
        // Convert channel entity
        //
        BaseEntity	ConvertChannelEntity(SmChannelEntity smEntity, BaseUnit parentUnit)
        {
            // Stays null for a null record or an entity type with no case below.
            BaseEntity		entity			= null;

            if(smEntity != null)
            {
                // The numeric type is cast here and checked by the switch below.
                ENTITY_TYPE		nEntityType = (ENTITY_TYPE)smEntity.type;

                Guid			entityUuid;
                // An empty guid becomes Guid.Empty; a malformed non-empty one makes Guid.Parse
                // throw.
                if(String.IsNullOrEmpty(smEntity.guid))
                {
                    // Guid.Empty is used when the record has no guid.
                    entityUuid = Guid.Empty;
                }
                else
                {
                    // The parsed Guid becomes the entity's identity.
                    entityUuid = Guid.Parse(smEntity.guid);
                }


                // Only live stream, playback and talk are built. Other types leave entity null and
                // skip the shared fields.
                switch(nEntityType)
                {
                    // LiveStreamEntity		
                    case ENTITY_TYPE.LIVE_STREAM:
                        {
                            // Live entity: copies video and audio codec capabilities.
                            entity = new LiveVideoEntity(entityUuid);
                            ((LiveVideoEntity)entity).m_nVideoCodecCap = (CODEC_TYPE)smEntity.videoCodecCap;
                            ((LiveVideoEntity)entity).m_nAudioCodecCap = (CODEC_TYPE)smEntity.audioCodecCap;
                            // Control moves on to the shared fields.
                            break;
                        }
                    // PlaybackVideoEntity
                    case ENTITY_TYPE.PLAYBACK:
                        {
                            // Playback entity: copies codec, play and speed capabilities, each
                            // cast to its enum.
                            entity = new PlaybackVideoEntity(entityUuid);
                            ((PlaybackVideoEntity)entity).m_nVideoCodecCap = (CODEC_TYPE)smEntity.videoCodecCap;
                            ((PlaybackVideoEntity)entity).m_nAudioCodecCap = (CODEC_TYPE)smEntity.audioCodecCap;
                            ((PlaybackVideoEntity)entity).m_nPlayCap = (PLAYBACK_CAP)smEntity.playCap;
                            ((PlaybackVideoEntity)entity).m_nSpeedCap = (PLAYBACK_SPEED_CAP)smEntity.speedCap;
                            ((PlaybackVideoEntity)entity).m_nSlowSpeedCap = (PLAYBACK_SPEED_CAP)smEntity.slowSpeedCap;
                            // Control moves on to the shared fields.
                            break;
                        }
                    // TalkEntity
                    case ENTITY_TYPE.TALK:
                        {
                            // Talk entity: copies codec, sample rate, bits per sample, channel
                            // count and frame size.
                            entity = new TalkEntity(entityUuid);
                            ((TalkEntity)entity).m_nCodec = (CODEC_TYPE)smEntity.codec;
                            ((TalkEntity)entity).m_nSampleRate = (int)smEntity.sampleRate;
                            ((TalkEntity)entity).m_nBitsPerSample = (short)smEntity.bitsPerSample;
                            ((TalkEntity)entity).m_nChannel = (short)smEntity.channel;
                            ((TalkEntity)entity).m_nFrameSize = (int)smEntity.frameSize;
                            // Control moves on to the shared fields.
                            break;
                        }
                }

                
                
                // Shared fields apply only to the types built above.
                if(entity != null)
                {
                    // The type stored on the entity is the same value the switch used.
                    entity.Type = nEntityType;

                    // Capability
                    entity.Capability = (ENTITY_CAPABILITY)smEntity.capability;

                    // oid
                    if(!String.IsNullOrEmpty(smEntity.oid))
                    {
                        // An entity without an OID in the JSON cannot be found later by the
                        // OID-based matching.
                        entity.m_lstTempParam.Add(TEMP_PARAM_KEY.OID, smEntity.oid);
                    }


                    // Set SM OID on TempParam
                    if(parentUnit.m_lstTempParam.ContainsKey(TEMP_PARAM_KEY.OID) == true)
                    {
                        // The parent unit's OID is copied under PARENT_OID. parentUnit must be
                        // non-null here.
                        entity.m_lstTempParam.Add(TEMP_PARAM_KEY.PARENT_OID, parentUnit.m_lstTempParam[TEMP_PARAM_KEY.OID]);
                    }
                    
                }
                


            }

            // Callers must handle null for unsupported types.
            return entity;
        }

        //-------------------------------------
        // Convert Profiles
        //
        Dictionary<PROFILE_TYPE, ushort>	ConvertProfileList(SmProfile smProfileList)
        {
            // Null only when no profile section is given.
            Dictionary<PROFILE_TYPE, ushort>		lstProfile = null;

            // A profile section that is present always yields a dictionary, possibly empty.
            if(smProfileList != null)
            {
                // Keys are added only for positive values, so each key appears at most once.
                lstProfile = new Dictionary<PROFILE_TYPE, ushort>();

                // Set profiles
                if(smProfileList.high > 0)
                {
                    // Zero means that profile is unset. For example, high 1 and medium 0 give only
                    // the HIGH key.
                    lstProfile.Add(PROFILE_TYPE.HIGH, (ushort)smProfileList.high);
                }
                // Medium is added only when it is positive.
                if(smProfileList.medium > 0)
                {
                    lstProfile.Add(PROFILE_TYPE.MEDIUM, (ushort)smProfileList.medium);
                }
                // Low is added only when it is positive.
                if(smProfileList.low > 0)
                {
                    lstProfile.Add(PROFILE_TYPE.LOW, (ushort)smProfileList.low);
                }
                // Record is added only when it is positive.
                if(smProfileList.record > 0)
                {
                    lstProfile.Add(PROFILE_TYPE.REC, (ushort)smProfileList.record);
                }
                // The event-record profile follows the same positive-only rule.
                if(smProfileList.recordEvent > 0)
                {
                    lstProfile.Add(PROFILE_TYPE.REC_EVENT, (ushort)smProfileList.recordEvent);
                }            
            }
            
            // The dictionary holds only positive profiles.
            return lstProfile;
        }

        //-------------------------------------
        // Convert Protocol Information
        //
        NetworkInfo ConvertNetworkInformation(SmNetworkInformation smNetInfo)
        {
            // Null when the JSON has no network section.
            NetworkInfo		networkInfo = null;

            if(smNetInfo != null)
            {
                // Any field not set below keeps NetworkInfo's default value.
                networkInfo = new NetworkInfo();
             

                // Address
                if(!String.IsNullOrEmpty(smNetInfo.addressList.http))
                {
                    // The address list must be non-null, since it is dereferenced directly. Empty
                    // strings leave that address type unset.
                    networkInfo.SetAddress(ADDRESS_TYPE.HTTP, smNetInfo.addressList.http);
                }
                // The HTTPS address is set only when non-empty.
                if(!String.IsNullOrEmpty(smNetInfo.addressList.https))
                {
                    networkInfo.SetAddress(ADDRESS_TYPE.HTTPS, smNetInfo.addressList.https);
                }
                // The TCP address is set only when non-empty.
                if(!String.IsNullOrEmpty(smNetInfo.addressList.tcp))
                {
                    networkInfo.SetAddress(ADDRESS_TYPE.TCP, smNetInfo.addressList.tcp);
                }
                // The RTSP address is set only when non-empty.
                if(!String.IsNullOrEmpty(smNetInfo.addressList.rtsp))
                {
                    networkInfo.SetAddress(ADDRESS_TYPE.RTSP, smNetInfo.addressList.rtsp);
                }
                // The WAN address is set only when non-empty.
                if(!String.IsNullOrEmpty(smNetInfo.addressList.wan))
                {
                    networkInfo.SetAddress(ADDRESS_TYPE.WAN, smNetInfo.addressList.wan);
                }

                // The numeric address type is cast to CONNECT_TYPE.
                networkInfo.m_nConnectType = (CONNECT_TYPE)smNetInfo.addressType;
                // DDNS credentials are copied as received.
                networkInfo.m_strDdnsID = smNetInfo.ddnsID;
                networkInfo.m_strDdnsPassword = smNetInfo.ddnsPassword;
                // The device and media protocol numbers are cast to their enums.
                networkInfo.m_nDevProtocolType = (DEVICE_PROTOCOL_TYPE)smNetInfo.devProtocolType;
                // The id is copied without change.
                networkInfo.m_strID = smNetInfo.id;
                networkInfo.m_strMacAddress = smNetInfo.macAddress;
                networkInfo.m_nMedProtocolType = (MEDIA_PROTOCOL_TYPE)smNetInfo.medProtocolType;


                // Model name and model type are copied without change.
                networkInfo.m_strModelName = smNetInfo.modelName;
                networkInfo.m_strModelType = smNetInfo.modelType;
                // The password is copied without change.
                networkInfo.m_strPassword = smNetInfo.password;
                

                // Port
                if(smNetInfo.portList.httpPort != 0)
                {
                    // The port list must be non-null. A zero port leaves the default in place, and
                    // non-zero values are cast to ushort.
                    networkInfo.SetPort(ADDRESS_TYPE.HTTP, (ushort)smNetInfo.portList.httpPort);
                }
                // The HTTPS port is set only when non-zero.
                if(smNetInfo.portList.httpsPort != 0)
                {
                    networkInfo.SetPort(ADDRESS_TYPE.HTTPS, (ushort)smNetInfo.portList.httpsPort);
                }
                // The TCP port is set only when non-zero.
                if(smNetInfo.portList.tcpPort != 0)
                {
                    networkInfo.SetPort(ADDRESS_TYPE.TCP, (ushort)smNetInfo.portList.tcpPort);
                }
                // The RTSP port is set only when non-zero.
                if(smNetInfo.portList.rtspPort != 0)
                {
                    networkInfo.SetPort(ADDRESS_TYPE.RTSP, (ushort)smNetInfo.portList.rtspPort);
                }
                // The WAN port is set only when non-zero.
                if(smNetInfo.portList.wanPort != 0)
                {
                    networkInfo.SetPort(ADDRESS_TYPE.WAN, (ushort)smNetInfo.portList.wanPort);
                }


                // The DDNS and SSL flags are copied as received.
                networkInfo.m_bUseDdns = smNetInfo.useDdns;
                networkInfo.m_bUseSSL = smNetInfo.useSSL;


                // Vendor name and version are copied without change.
                networkInfo.m_strVendorName = smNetInfo.vendorName;
                networkInfo.m_strVersion = smNetInfo.version;


                // Additional password
                SmAdditionalPasswordList		additionPasswordList = smNetInfo.additionalPasswordList;
                // Without this section, the additional password array keeps its defaults.
                if(additionPasswordList != null)
                {
                    // Fills the first three slots of the array, so it must have room for at least
                    // three entries.
                    networkInfo.m_arrAdditionalPassword[0] = additionPasswordList.password1;
                    networkInfo.m_arrAdditionalPassword[1] = smNetInfo.additionalPasswordList.password2;
                    networkInfo.m_arrAdditionalPassword[2] = smNetInfo.additionalPasswordList.password3;
                }

                
            }

            // Null only when the JSON had no network section.
            return networkInfo;
        }

        //-------------------------------------
        // Convert TimeZone Information
        //
        TimeZoneInfo2	ConvertTimeZone(SmTimeZone smTimeZone)
        {
            // Null when the JSON has no timeZone section.
            TimeZoneInfo2	timeZone = null;

            if(smTimeZone != null)
            {
                ushort			startMonth,startDay, startWeek;
                ushort			endMonth, endDay, endWeek;
                TimeZoneInfo2.SYSTEMTIME		standardDateFromJson;
                TimeZoneInfo2.SYSTEMTIME		daylightDateFromJson;
                // Fields not set below keep the struct's defaults.
                TimeZoneInfo2.TIME_ZONE_INFORMATION		timeZoneInfo = new TimeZoneInfo2.TIME_ZONE_INFORMATION();


                // Daylight bias
                timeZoneInfo.DaylightBias = (int)smTimeZone.bias;

                // Both transition dates are stamped with the current local year.
                DateTime		currDateTime = DateTime.Now;

                // Dst start time
                if(!String.IsNullOrEmpty(smTimeZone.startDst))
                {
                    // A new SYSTEMTIME is built for the daylight start date.
                    daylightDateFromJson = new TimeZoneInfo2.SYSTEMTIME();
                    daylightDateFromJson.wYear = (ushort)currDateTime.Year;

                    // startDst is read by position: chars 0-1 month, 2 week, 3 weekday, 4-5 hour.
                    // "031202" gives month 3, week 1, weekday 2, hour 2. Shorter strings make
                    // Substring throw, and non-digits make Parse throw.
                    startMonth = ushort.Parse(smTimeZone.startDst.Substring(0, 2));
                    startWeek = ushort.Parse(smTimeZone.startDst.Substring(2,1));
                    daylightDateFromJson.wDayOfWeek = ushort.Parse(smTimeZone.startDst.Substring(3,1));
                    daylightDateFromJson.wHour = ushort.Parse(smTimeZone.startDst.Substring(4,2));
                    // The week digit is what ends up in wDay.
                    startDay = startWeek;

                    // The parsed month is stored on the daylight date.
                    daylightDateFromJson.wMonth	= startMonth;
                    daylightDateFromJson.wDay = startDay;

                    // DaylightDate is set only when startDst is non-empty.
                    timeZoneInfo.DaylightDate = daylightDateFromJson;
                }

                // Dst end time
                if(!String.IsNullOrEmpty(smTimeZone.endDst))
                {
                    // A new SYSTEMTIME is built for the daylight end date.
                    standardDateFromJson = new TimeZoneInfo2.SYSTEMTIME();
                    standardDateFromJson.wYear = (ushort)currDateTime.Year;

                    // endDst uses the same six-character layout as startDst.
                    endMonth = ushort.Parse(smTimeZone.endDst.Substring(0, 2));
                    endWeek = ushort.Parse(smTimeZone.endDst.Substring(2,1));
                    standardDateFromJson.wDayOfWeek = ushort.Parse(smTimeZone.endDst.Substring(3,1));
                    standardDateFromJson.wHour = ushort.Parse(smTimeZone.endDst.Substring(4,2));
                    // Again the week digit becomes wDay.
                    endDay = endWeek;

                    // The parsed month is stored on the standard date.
                    standardDateFromJson.wMonth	= endMonth;
                    standardDateFromJson.wDay = endDay;

                    // StandardDate is set only when endDst is non-empty.
                    timeZoneInfo.StandardDate = standardDateFromJson;
                }

                // Set bias
                timeZoneInfo.Bias = (int)smTimeZone.gmt;
            

                // The wrapper is built from the struct once all fields are set.
                timeZone = new TimeZoneInfo2(timeZoneInfo);
            }
            
            // Null when no time zone section was given.
            return timeZone;
        }


        //-------------------------------------
        // Destructor
        //
        protected virtual void Dispose(bool b)
        {
        }

        //-------------------------------------
        // Destructor
        //
        public void Dispose()
        {
            // Calls the overridable overload with true, the usual path for an explicit Dispose.
            Dispose(true);
            // Tells the garbage collector to skip finalization for this instance after an explicit
            // dispose.
            GC.SuppressFinalize(this);
        }

    }

    #endregion
}
