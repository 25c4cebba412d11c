/*
 * Defines the JSON shapes that Newtonsoft.Json maps to and from the snake_case and camelCase keys,
 * in three groups: a session request tree, a response wrapper that reuses the request's Session
 * type, and a quality listing of video and audio entries. Each request type implements ICloneable
 * with a deep copy, so a whole session can be duplicated before it is edited. GetSrcIdToMuxOject
 * walks down to the first audio and video id lists, and SetNewAudioIds and SetNewVideoIds replace
 * those lists with a single id. NicoVideoQualityFormat pairs one video string with one audio
 * string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SupportedSite.NicoVideoParsers
{
    /// <summary>
    /// Holds no members of its own and serves only as a namespace-like container for the nested
    /// request types.
    /// </summary>
    class NicoVideoRequestQualityModel
    {
        /// <summary>
        /// Top of the request tree, with the whole payload under the "session" key.
        /// </summary>
        internal class RequestQualityRoot : ICloneable
        {
            [JsonProperty("session")]
            public Session Session { get; set; }

            /// <summary>
            /// Follows Session, then the first ContentSrcIdSet, then its first ContentSrcId, and
            /// returns that element's SrcIdToMux; a null list, an empty list or a null first
            /// element at any level gives null instead of an exception.
            /// </summary>
            public SrcIdToMux GetSrcIdToMuxOject()
            {
                var contentSrcIdSets = Session.ContentSrcIdSets;
                if (contentSrcIdSets == null)
                {
                    return null;
                }
                // FirstOrDefault returns null for an empty list, so for example ContentSrcIdSets =
                // [] ends here with null, just like a missing list.
                var contentSrcIdSet = contentSrcIdSets.FirstOrDefault();
                if (contentSrcIdSet == null)
                {
                    return null;
                }
                var ids = contentSrcIdSet.ContentSrcIds;
                if (ids == null)
                {
                    return null;
                }
                var contentSrcId = ids.FirstOrDefault();
                if (contentSrcId == null)
                {
                    return null;
                }
                // Returns the live object and not a copy, so calling SetNewAudioIds or
                // SetNewVideoIds on it changes this root; clone the root first if the original
                // must stay as it was.
                return contentSrcId.SrcIdToMux;
            }
            
            /// <summary>
            /// Deep copy that relies on Session.Clone, so Session must be non-null here.
            /// </summary>
            public object Clone()
            {
                var root = new RequestQualityRoot()
                {
                    Session = (Session)this.Session.Clone()
                };

                return root;
            }
        }

        internal class Session : ICloneable
        {
            [JsonProperty("client_info")]
            public ClientInfo ClientInfo { get; set; }

            [JsonProperty("content_auth")]
            public ContentAuth ContentAuth { get; set; }

            [JsonProperty("content_id")]
            public string ContentId { get; set; }

            /// <summary>
            /// Only the first set, and within it only the first id, is read by GetSrcIdToMuxOject;
            /// any later entries are still deserialized and cloned.
            /// </summary>
            [JsonProperty("content_src_id_sets")]
            public List<ContentSrcIdSet> ContentSrcIdSets { get; set; }

            [JsonProperty("content_type")]
            public string ContentType { get; set; }

            [JsonProperty("content_uri")]
            public string ContentUri { get; set; }

            [JsonProperty("keep_method")]
            public KeepMethod KeepMethod { get; set; }

            [JsonProperty("priority")]
            public double Priority { get; set; }

            [JsonProperty("protocol")]
            public NicoProtocol Protocol { get; set; }

            [JsonProperty("recipe_id")]
            public string RecipeId { get; set; }

            [JsonProperty("session_operation_auth")]
            public SessionOperationAuth SessionOperationAuth { get; set; }

            [JsonProperty("timing_constraint")]
            public string TimingConstraint { get; set; }

            /// <summary>
            /// Builds a deep copy: strings and numbers are copied by value (strings are immutable),
            /// and every nested object is cloned through its own Clone. ClientInfo, ContentAuth,
            /// KeepMethod, Protocol and SessionOperationAuth must therefore be non-null, and so
            /// must ContentSrcIdSets, because Select on a null source throws ArgumentNullException.
            /// </summary>
            public object Clone()
            {
                Session session = new Session()
                {
                    ClientInfo = (ClientInfo)this.ClientInfo.Clone(),
                    ContentAuth = (ContentAuth)this.ContentAuth.Clone(),
                    ContentId = this.ContentId,
                    ContentSrcIdSets = this.ContentSrcIdSets.Select(item => (ContentSrcIdSet)item.Clone()).ToList(),
                    ContentType = this.ContentType,
                    ContentUri = this.ContentUri,
                    KeepMethod = (KeepMethod)this.KeepMethod.Clone(),
                    Priority = this.Priority,
                    Protocol = (NicoProtocol)this.Protocol.Clone(),
                    RecipeId = this.RecipeId,
                    SessionOperationAuth = (SessionOperationAuth)this.SessionOperationAuth.Clone(),
                    TimingConstraint = this.TimingConstraint
                };
                return session;
            }
        }

        internal class ClientInfo : ICloneable
        {
            [JsonProperty("player_id")]
            public string PlayerId { get; set; }

            public object Clone()
            {
                // PlayerId is a string, so sharing the reference still gives a copy that does not
                // change when the original does.
                var client = new ClientInfo()
                {
                    PlayerId = this.PlayerId,
                };
                return client;
            }

        }

        internal class ContentAuth : ICloneable
        {
            [JsonProperty("auth_type")]
            public string AuthType { get; set; }

            [JsonProperty("content_key_timeout")]
            public long ContentKeyTimeout { get; set; }

            [JsonProperty("service_id")]
            public string ServiceId { get; set; }

            [JsonProperty("service_user_id")]
            public string ServiceUserId { get; set; }

            /// <summary>
            /// Every member is a string or a long, so a member-wise copy is already a full copy.
            /// </summary>
            public object Clone()
            {
                var content = new ContentAuth()
                {
                    AuthType = this.AuthType,
                    ContentKeyTimeout = this.ContentKeyTimeout,
                    ServiceId = this.ServiceId,
                    ServiceUserId = this.ServiceUserId,
                };
                return content;
            }

        }

        /// <summary>
        /// One entry of content_src_id_sets, holding a list of ContentSrcId.
        /// </summary>
        internal class ContentSrcIdSet : ICloneable
        {
            [JsonProperty("content_src_ids")]
            public List<ContentSrcId> ContentSrcIds { get; set; }
            public object Clone()
            {
                // Clones each ContentSrcId into a new list; ContentSrcIds must be non-null for
                // Select to run.
                var contentSrcIdSet = new ContentSrcIdSet()
                {
                    ContentSrcIds = this.ContentSrcIds.Select(item => (ContentSrcId)item.Clone()).ToList()
                };
                return contentSrcIdSet;
            }
        }

        internal class ContentSrcId : ICloneable
        {
            [JsonProperty("src_id_to_mux")]
            public SrcIdToMux SrcIdToMux { get; set; }
            /// <summary>
            /// SrcIdToMux must be non-null, because its Clone is called directly.
            /// </summary>
            public object Clone()
            {
                var src = new ContentSrcId()
                {
                    SrcIdToMux = (SrcIdToMux)this.SrcIdToMux.Clone()
                };
                return src;
            }
        }

        /// <summary>
        /// The audio and video id lists that GetSrcIdToMuxOject returns and that the two setters
        /// below replace.
        /// </summary>
        internal class SrcIdToMux : ICloneable
        {
            [JsonProperty("audio_src_ids")]
            public List<string> AudioSrcIds { get; set; }
            [JsonProperty("video_src_ids")]
            public List<string> VideoSrcIds { get; set; }

            /// <summary>
            /// Replaces the whole list with one element; for example, ["a", "b"] becomes ["x"]
            /// after SetNewAudioIds("x").
            /// </summary>
            public void SetNewAudioIds(string audio)
            {
                // Assigns a new list instead of clearing the old one, so code still holding the
                // previous list keeps seeing its old contents.
                AudioSrcIds = new List<string>(new[] { audio });
            }
            public void SetNewVideoIds(string video)
            {
                VideoSrcIds = new List<string>(new[] { video });
            }

            /// <summary>
            /// The List&lt;string&gt; copy constructor copies the elements into new lists, so later
            /// changes to the copy do not reach the original; both lists must be non-null or the
            /// constructor throws ArgumentNullException.
            /// </summary>
            public object Clone()
            {
                return new SrcIdToMux()
                {
                    AudioSrcIds = new List<string>(this.AudioSrcIds),
                    VideoSrcIds = new List<string>(this.VideoSrcIds)
                };
            }
        }

        internal class KeepMethod : ICloneable
        {
            [JsonProperty("heartbeat")]
            public Heartbeat Heartbeat { get; set; }
            /// <summary>
            /// Heartbeat must be non-null, because its Clone is called directly.
            /// </summary>
            public object Clone()
            {
                return new KeepMethod()
                {
                    Heartbeat = (Heartbeat)this.Heartbeat.Clone(),
                };
            }
        }

        internal class Heartbeat : ICloneable
        {
            /// <summary>
            /// Serialized under "lifetime" as a long.
            /// </summary>
            [JsonProperty("lifetime")]
            public long Lifetime { get; set; }
            public object Clone()
            {
                return new Heartbeat()
                {
                    Lifetime = this.Lifetime
                };
            }
        }

        internal class NicoProtocol : ICloneable
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("parameters")]
            public ProtocolParameters Parameters { get; set; }
            /// <summary>
            /// Parameters must be non-null; Name is a string and is copied by reference.
            /// </summary>
            public object Clone()
            {
                return new NicoProtocol()
                {
                    Name = this.Name,
                    Parameters = (ProtocolParameters)this.Parameters.Clone()
                };

            }
        }

        /// <summary>
        /// Link in the protocol chain that leads down to the HTTP output and HLS settings.
        /// </summary>
        internal class ProtocolParameters : ICloneable
        {
            [JsonProperty("http_parameters")]
            public HttpParameters HttpParameters { get; set; }
            /// <summary>
            /// HttpParameters must be non-null for this copy.
            /// </summary>
            public object Clone()
            {
                return new ProtocolParameters()
                {
                    HttpParameters = (HttpParameters)this.HttpParameters.Clone(),
                };
            }
        }

        internal class HttpParameters : ICloneable
        {
            [JsonProperty("parameters")]
            public HttpParametersParameters Parameters { get; set; }
            /// <summary>
            /// Parameters must be non-null here, while the two members one level down may be null.
            /// </summary>
            public object Clone()
            {
                return new HttpParameters()
                {
                    Parameters = (HttpParametersParameters)this.Parameters.Clone()
                };
            }
        }

        /// <summary>
        /// Both members are optional: Clone uses ?. on each, so a missing download or HLS block
        /// stays null in the copy instead of throwing.
        /// </summary>
        internal class HttpParametersParameters : ICloneable
        {
            [JsonProperty("http_output_download_parameters")]
            public HttpOutputDownloadParameters HttpOutputDownloadParameters { get; set; }

            [JsonProperty("hls_parameters")]
            public HlsParameters HlsParameters { get; set; }
            public object Clone()
            {
                // When a member is null, ?. yields null and casting null to the target type is
                // still null.
                return new HttpParametersParameters()
                {
                    HttpOutputDownloadParameters = (HttpOutputDownloadParameters)HttpOutputDownloadParameters?.Clone(),
                    HlsParameters = (HlsParameters)HlsParameters?.Clone()
                };
            }
        }

        /// <summary>
        /// UseSsl and UseWellKnownPort are strings, not bools, and are passed through exactly as
        /// deserialized.
        /// </summary>
        internal class HlsParameters : ICloneable
        {
            [JsonProperty("use_ssl")]
            public string UseSsl { get; set; }

            [JsonProperty("use_well_known_port")]
            public string UseWellKnownPort { get; set; }

            [JsonProperty("transfer_preset")]
            public string TransferPreset { get; set; }

            [JsonProperty("segment_duration")]
            public long SegmentDuration { get; set; }

            [JsonProperty("encryption")]
            public Encryption Encryption { get; set; }
            /// <summary>
            /// Unlike its optional parent members, Encryption is cloned without a null check, so it
            /// must be present whenever this block exists.
            /// </summary>
            public object Clone()
            {
                return new HlsParameters()
                {
                    UseSsl = UseSsl,
                    UseWellKnownPort = UseWellKnownPort, 
                    TransferPreset = TransferPreset,
                    SegmentDuration = SegmentDuration,
                    Encryption = (Encryption)this.Encryption.Clone(),
                };
            }
        }

        internal class Encryption : ICloneable
        {
            [JsonProperty("hls_encryption_v1")]
            public HlsEncryptionV1 HlsEncryption { get; set; }
            /// <summary>
            /// HlsEncryption must be non-null, because its Clone is called directly.
            /// </summary>
            public object Clone()
            {
                return new Encryption()
                {
                    HlsEncryption = (HlsEncryptionV1)HlsEncryption.Clone()
                };
            }
        }

        internal class HlsEncryptionV1 : ICloneable
        {
            [JsonProperty("encrypted_key")]
            public string EncryptedKey { get; set; }

            [JsonProperty("key_uri")]
            public string KeyUri { get; set; }

            /// <summary>
            /// Both members are strings, so a member-wise copy is already a full copy.
            /// </summary>
            public object Clone()
            {
                return new HlsEncryptionV1()
                {
                    EncryptedKey = EncryptedKey,
                    KeyUri = KeyUri
                };
            }
        }

        internal class HttpOutputDownloadParameters : ICloneable
        {
            [JsonProperty("use_ssl")]
            public string UseSsl { get; set; }

            [JsonProperty("use_well_known_port")]
            public string UseWellKnownPort { get; set; }
            /// <summary>
            /// Both members are strings, so a member-wise copy is already a full copy.
            /// </summary>
            public object Clone()
            {
                return new HttpOutputDownloadParameters()
                {
                    UseSsl = UseSsl,
                    UseWellKnownPort = UseWellKnownPort,
                };
            }
        }

        internal class SessionOperationAuth : ICloneable
        {
            [JsonProperty("session_operation_auth_by_signature")]
            public SessionOperationAuthBySignature SessionOperationAuthBySignature { get; set; }
            /// <summary>
            /// SessionOperationAuthBySignature must be non-null, because its Clone is called
            /// directly.
            /// </summary>
            public object Clone()
            {
                return new SessionOperationAuth()
                {
                    SessionOperationAuthBySignature = (SessionOperationAuthBySignature)this.SessionOperationAuthBySignature.Clone()
                };
            }
        }

        internal class SessionOperationAuthBySignature : ICloneable
        {
            [JsonProperty("signature")]
            public string Signature { get; set; }

            [JsonProperty("token")]
            public string Token { get; set; }
            /// <summary>
            /// Both members are strings, so a member-wise copy is already a full copy.
            /// </summary>
            public object Clone()
            {
                return new SessionOperationAuthBySignature()
                {
                    Signature = Signature,
                    Token = Token
                };
            }
        }

    }

    /// <summary>
    /// Wrapper for the reply, under the keys data.session; no Clone is defined here.
    /// </summary>
    class NicoVideoResponseQualityModel
    {
        internal class ResponseQualityRoot
        {
            [JsonProperty("data")]
            public Data Data { get; set; }
        }
        internal class Data
        {
            /// <summary>
            /// Reuses the request Session type, so a returned session deserializes into the same
            /// tree and can be deep-copied with Session.Clone.
            /// </summary>
            [JsonProperty("session")]
            public NicoVideoRequestQualityModel.Session Session { get; set; }
        }
    }

    /// <summary>
    /// Read-only listing of the available video and audio variants; none of these types implement
    /// ICloneable.
    /// </summary>
    class NicoVideoDataApiQualityModel
    {
        internal class VideoAudioQualityModel
        {
            [JsonProperty("quality")]
            public Quality Quality { get; set; }
        }

        internal class Quality
        {
            [JsonProperty("videos")]
            public List<Video> Videos { get; set; }

            [JsonProperty("audios")]
            public List<Audio> Audios { get; set; }
        }

        internal class Audio
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// Maps the JSON key isAvailable to a bool.
            /// </summary>
            [JsonProperty("isAvailable")]
            public bool Available { get; set; }

            [JsonProperty("metadata")]
            public MetadataAudio Metadata { get; set; }
        }

        internal class Video
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("isAvailable")]
            public bool Available { get; set; }

            /// <summary>
            /// Holds the bitrate, the resolution and the label for this video entry.
            /// </summary>
            [JsonProperty("metadata")]
            public MetadataVideo Metadata { get; set; }
        }

        internal class Resolution
        {
            /// <summary>
            /// Width and height are longs, under a nested resolution object.
            /// </summary>
            [JsonProperty("width")]
            public long Width { get; set; }

            [JsonProperty("height")]
            public long Height { get; set; }
        }

        internal class MetadataVideo
        {
            [JsonProperty("bitrate")]
            public long Bitrate { get; set; }

            [JsonProperty("resolution")]
            public Resolution Resolution { get; set; }

            [JsonProperty("label")]
            public string Label { get; set; }
        }

        internal class MetadataAudio
        {
            [JsonProperty("bitrate")]
            public long Bitrate { get; set; }

            /// <summary>
            /// Kept as a string exactly as deserialized, unlike the numeric Bitrate.
            /// </summary>
            [JsonProperty("samplingRate")]
            public string SamplingRate { get; set; }
        }
    }

    /// <summary>
    /// Immutable pair: the getter-only properties can be set only in the constructor, so a created
    /// instance never changes.
    /// </summary>
    class NicoVideoQualityFormat
    {
        public string Video { get; }
        public string Audio { get; }
        public NicoVideoQualityFormat(string video, string audio)
        {
            Video = video;
            Audio = audio;
        }
    }

}
