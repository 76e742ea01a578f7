/*
 * Rebuilds channel, entity, preset-group and schedule objects from SM JSON, the reverse of what
 * JsonMaker produces. ConvertChannels returns a dictionary that maps each newly created channel to
 * its parsed entities; camera-type channels become CameraEx, and every channel and entity is
 * parented to the unit passed in. ConvertPresetGroup builds a PresetGroupCtrl for one camera.
 * ConvertScheduleDateInfo appends parsed time ranges to the normal or holiday list of an existing
 * ScheduleInfo.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using CommonLib.Control;


/////////////////////////////////////////////////////////
namespace DllSmClientMan
{
    partial class JsonParser
    {
        //-------------------------------------
        // Convert channels with their entities
        //
        public Dictionary<BaseChannel, List<BaseEntity>> ConvertChannels(string json, BaseUnit parentUnit)
        {
            // A null result means no data, which is different from an empty list: "[]" gives an
            // empty dictionary, while an empty string or JSON null gives null.
            Dictionary<BaseChannel, List<BaseEntity>>	dicChannel	= null;

            if(String.IsNullOrEmpty(json))
            {
                return dicChannel;
            }

            List<SmChannel> lstSmChannel = JsonConvert.DeserializeObject<List<SmChannel>>(json, m_JsonSerializerSettings);
            if(lstSmChannel == null)
            {
                return dicChannel;
            }

            dicChannel = new Dictionary<BaseChannel, List<BaseEntity>>();
            foreach(var smChannel in lstSmChannel)
            {
                // Guid.Parse throws on a missing or malformed guid; the exception leaves the
                // method, so callers never get a partly filled dictionary.
                Guid			channelUuid = Guid.Parse(smChannel.guid);
                BaseChannel		channel;

                // Only the CAM type gets the CameraEx subclass; any other value, including one not
                // defined in CHANNEL_TYPE, is cast unchecked into a plain BaseChannel.
                if(smChannel.type == (ulong)CHANNEL_TYPE.CAM)
                {
                    channel = new CameraEx(channelUuid, parentUnit.Uuid);
                }
                else
                {
                    channel = new BaseChannel(channelUuid, parentUnit.Uuid, (CHANNEL_TYPE)smChannel.type);
                }

                channel.Name = smChannel.name;
                channel.Name2 = smChannel.name2;
                channel.Description = smChannel.description;
                channel.Disable = smChannel.disable;
                channel.Extension = smChannel.extension;
                channel.Capability = (ENTITY_CAPABILITY)smChannel.capability;
                channel.Order = smChannel.ordering;
                channel.PeerAddress = smChannel.peerAddress;
                channel.CreateTime = (long)smChannel.createTime;
                channel.NetInfo = ConvertNetworkInformation(smChannel.networkInfo);
                // If the profile list converts to null, the channel keeps the list its constructor
                // created instead of storing null.
                channel.m_lstProfile = ConvertProfileList(smChannel.profile) ?? channel.m_lstProfile;

                // An empty OID adds no entry, so converting the channel back with
                // ConvertToSmChannel writes a null oid.
                if(!String.IsNullOrEmpty(smChannel.oid))
                {
                    channel.m_lstTempParam.Add(TEMP_PARAM_KEY.OID, smChannel.oid);
                }

                List<BaseEntity>	lstEntity = new List<BaseEntity>();
                foreach(var smEntity in smChannel.entities)
                {
                    // Entities that ConvertChannelEntity cannot map come back null and are
                    // dropped. Kept entities are parented to this channel's UUID whatever their
                    // JSON says.
                    BaseEntity		entity = ConvertChannelEntity(smEntity, channel);
                    if(entity != null)
                    {
                        entity.ParentUuid = channelUuid;
                        lstEntity.Add(entity);
                    }
                }

                dicChannel.Add(channel, lstEntity);
            }

            return dicChannel;
        }

        //-------------------------------------
        // Convert preset groups of a camera
        //
        public PresetGroupCtrl ConvertPresetGroup(string json, Guid camUuid)
        {
            SmPresetGroupList	smPresetGroupList = JsonConvert.DeserializeObject<SmPresetGroupList>(json, m_JsonSerializerSettings);
            if(smPresetGroupList == null)
            {
                return null;
            }

            PresetGroupCtrl		presetGroupCtrl = new PresetGroupCtrl(camUuid);
            foreach(var smPresetGroup in smPresetGroupList.PresetGroup)
            {
                PresetGroup		presetGroup = new PresetGroup();
                presetGroup.m_strID = smPresetGroup.ID;
                presetGroup.m_nPatrolInterval = smPresetGroup.PatrolInterval;
                // Using is numeric on the wire: any nonzero value, such as 2, counts as in use.
                presetGroup.m_bUsing = (smPresetGroup.Using != 0);
                // Preset indexes are appended in the order the JSON sequence lists them.
                presetGroup.m_lstIndex.AddRange(smPresetGroup.Sequence.Index);
                presetGroupCtrl.m_lstPresetGroup.Add(presetGroup);
            }

            return presetGroupCtrl;
        }

        //-------------------------------------
        // Convert schedule date information: times of the day, and for a weekly schedule the day of the week
        //
        void ConvertScheduleDateInfo(bool bHoliday, ScheduleInfo scheduleInfo, List<SmScheduleObject> lstScheduleObj, ScheduleInfo.TIME_CYCLE nTimeCycle)
        {
            // Entries are appended to the chosen list and existing ones are kept, so calling this
            // twice with the same objects duplicates them.
            List<ScheduleDateInfo>	lstDateInfo = bHoliday ? scheduleInfo.m_lstHolidayDateInfo : scheduleInfo.m_lstDateInfo;

            foreach(var smScheduleObj in lstScheduleObj)
            {
                ScheduleDateInfo	dateInfo = new ScheduleDateInfo();
                // SubType is kept only for weekly schedules; every other cycle stores 0, whatever
                // the JSON holds.
                dateInfo.m_nSubType = (nTimeCycle == ScheduleInfo.TIME_CYCLE.WEEKLY) ? smScheduleObj.SubType : 0;
                // For example, "08:30:00" parses to 8 h 30 min. A malformed string throws, and the
                // entries already appended stay in the list.
                dateInfo.m_StartTime = TimeSpan.Parse(smScheduleObj.StartTime);
                dateInfo.m_EndTime = TimeSpan.Parse(smScheduleObj.EndTime);
                lstDateInfo.Add(dateInfo);
            }
        }
    }
}
