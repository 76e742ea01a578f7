/*
 * Converts in-memory components, channels and their entities into the indented JSON sent to the SM
 * web service, using the shared m_JsonSerializerSettings. ConvertComponent and ConvertToSmChannel
 * copy the same common fields: identity, names, flags, enum values widened to ulong, and the OID
 * if the temporary parameters hold one. Channels also carry their profiles and entity list, and
 * media gateways also carry transcoder settings. ConvertChannelList builds one SmChannel per
 * dictionary entry, and each entity goes through ConvertSmChannelEntity, which fills only the
 * fields that match the entity's runtime type.
 */
using System;
using System.Collections.Generic;

using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using Newtonsoft.Json;

namespace DllSmClientMan
{
    partial class JsonMaker
    {
        public string ConvertComponent(BaseComponent component)
        {
            SmComponent smComponent = new SmComponent();
            string szOID;

            smComponent.guid = component.Uuid.ToString();
            smComponent.name = component.Name;
            smComponent.name2 = component.Name2;
            smComponent.description = component.Description;
            smComponent.disable = component.Disable;
            smComponent.extension = component.Extension;
            smComponent.capability = (ulong)component.Capability;
            smComponent.type = (ulong)component.ChannelType;
            smComponent.ordering = component.Order;
            smComponent.peerAddress = component.PeerAddress;
            smComponent.createTime = (ulong)component.CreateTime;
            // The OID is optional: if there is no TEMP_PARAM_KEY.OID entry, oid is null rather
            // than an empty string.
            smComponent.oid = component.m_lstTempParam.TryGetValue(TEMP_PARAM_KEY.OID, out szOID) ? szOID : null;
            smComponent.networkInfo = ConvertNetworkInformation(component.NetInfo);
            smComponent.timeZone = ConvertTimeZone(component.m_TimeZone);

            // Only media gateways have transcoder limits; for other components these four fields
            // keep the values SmComponent is created with.
            MediaGateway mediaGateway = component as MediaGateway;
            if (mediaGateway != null)
            {
                smComponent.transcoderMaxCpuUsage = (ulong)mediaGateway.m_nMaxCpuUsage;
                smComponent.transcoderMaxMemoryUsage = (ulong)mediaGateway.m_nMaxMemoryUsage;
                smComponent.transcoderEnable = mediaGateway.m_bUseTranscoder;
                smComponent.transcoderLicense = mediaGateway.m_bTranscoderLicense;
            }

            return JsonConvert.SerializeObject(smComponent, Formatting.Indented, m_JsonSerializerSettings);
        }

        /// <summary>
        /// Each dictionary key becomes one channel object, paired with its own entity list, and the
        /// output order follows the dictionary's enumeration order.
        /// </summary>
        public string ConvertChannelList(Dictionary<BaseChannel, List<BaseEntity>> dicChannel)
        {
            List<SmChannel> lstSmChannel = new List<SmChannel>();

            foreach (KeyValuePair<BaseChannel, List<BaseEntity>> pair in dicChannel)
            {
                lstSmChannel.Add(ConvertToSmChannel(pair.Key, pair.Value));
            }

            return JsonConvert.SerializeObject(lstSmChannel, Formatting.Indented, m_JsonSerializerSettings);
        }

        SmChannel ConvertToSmChannel(BaseChannel channel, List<BaseEntity> lstEntity)
        {
            SmChannel smChannel = new SmChannel();
            string szOID;

            smChannel.guid = channel.Uuid.ToString();
            smChannel.name = channel.Name;
            smChannel.name2 = channel.Name2;
            smChannel.description = channel.Description;
            smChannel.disable = channel.Disable;
            smChannel.extension = channel.Extension;
            smChannel.capability = (ulong)channel.Capability;
            smChannel.type = (ulong)channel.ChannelType;
            smChannel.ordering = channel.Order;
            smChannel.peerAddress = channel.PeerAddress;
            smChannel.createTime = (ulong)channel.CreateTime;
            smChannel.oid = channel.m_lstTempParam.TryGetValue(TEMP_PARAM_KEY.OID, out szOID) ? szOID : null;
            smChannel.profile = ConvertProfileList(channel.m_lstProfile);
            smChannel.networkInfo = ConvertNetworkInformation(channel.NetInfo);

            // A null entity list is allowed; the channel is then sent with the entities collection
            // left as SmChannel creates it.
            if (lstEntity != null)
            {
                foreach (BaseEntity entity in lstEntity)
                {
                    smChannel.entities.Add(ConvertSmChannelEntity(entity));
                }
            }

            return smChannel;
        }

        SmChannelEntity ConvertSmChannelEntity(BaseEntity entity)
        {
            SmChannelEntity smEntity = new SmChannelEntity();
            string szOID;

            smEntity.guid = entity.Uuid.ToString();
            smEntity.type = (ulong)entity.Type;
            smEntity.capability = (ulong)entity.Capability;
            smEntity.oid = entity.m_lstTempParam.TryGetValue(TEMP_PARAM_KEY.OID, out szOID) ? szOID : null;

            // This check stands apart from the else-if chain below, so an entity that passes both
            // this test and one of the later ones gets both sets of fields.
            if (entity is LiveVideoEntity)
            {
                smEntity.videoCodecCap = (ulong)((LiveVideoEntity)entity).m_nVideoCodecCap;
                smEntity.audioCodecCap = (ulong)((LiveVideoEntity)entity).m_nAudioCodecCap;
            }

            // Playback and talk fields exclude each other; an entity matching neither keeps only
            // the common fields set above.
            if (entity is PlaybackVideoEntity)
            {
                smEntity.playCap = (ulong)((PlaybackVideoEntity)entity).m_nPlayCap;
                smEntity.speedCap = (ulong)((PlaybackVideoEntity)entity).m_nSpeedCap;
                smEntity.slowSpeedCap = (ulong)((PlaybackVideoEntity)entity).m_nSlowSpeedCap;
            }
            else if (entity is TalkEntity)
            {
                smEntity.codec = (ulong)((TalkEntity)entity).m_nCodec;
                smEntity.sampleRate = (ulong)((TalkEntity)entity).m_nSampleRate;
                smEntity.bitsPerSample = (ulong)((TalkEntity)entity).m_nBitsPerSample;
                smEntity.channel = (ulong)((TalkEntity)entity).m_nChannel;
                smEntity.frameSize = (ulong)((TalkEntity)entity).m_nFrameSize;
            }

            return smEntity;
        }
    }
}
