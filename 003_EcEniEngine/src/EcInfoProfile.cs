/*
 * Reads and writes an ENI Profile element holding a profile number, a channel count, an object
 * dictionary and diagnostic messages. Reading goes through a static cache keyed by a string hash,
 * so identical profile XML yields one shared object. Writing emits the cached XML string of the
 * matching cache entry raw. Both cache paths are bypassed while
 * EcEniEngineDefaults.DisableMergeMdpProfileOnRequrest is set. The dictionary and the diagnostic
 * texts come either inline or from files resolved through the slave's device data. The extension
 * helpers convert the profile id to and from its number text.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace EcEniEngine
{
    internal static class EcInfoProfileNoHelper
    {
        /// <summary>
        /// Turns a known profile id into its number text, e.g. ECia402 gives "402"; every other
        /// value, ENoProfile included, gives "0".
        /// </summary>
        public static string GetName(this EcInfoProfileId input)
        {
            switch (input)
            {
                case EcInfoProfileId.ECia402:
                    return "402";
                case EcInfoProfileId.EMdp5001:
                    return "5001";
            }
            return "0";
        }

        /// <summary>
        /// The receiver value is ignored; only the number parsed from value decides the result, so
        /// "5001" maps to EMdp5001 and any number other than 402 or 5001 maps to ENoProfile.
        /// </summary>
        public static EcInfoProfileId Parse(this EcInfoProfileId input, string value)
        {
            var res = EcInfoProfileId.ENoProfile;
            var no = EcXmlUtility.ParseUint(value, null, null);
            switch (no)
            {
                case (uint)402:
                    res = EcInfoProfileId.ECia402;
                    break;
                case (uint)5001:
                    res = EcInfoProfileId.EMdp5001;
                    break;
            }
            return res;
        }
    }

    internal class EcInfoProfile
    {
        public EcInfoProfile()
        {
            DiagMessages = new Dictionary<uint, string>();
        }

        // All profiles which have been read from an ENI by the ENI-engine.
        // Caching is used to minimize the copies of profiles needed in a project and to speed up the generation of
        // the project ENI.
        private static readonly List<EcInfoProfile> Cache = new List<EcInfoProfile>();

        /// <summary>
        /// Hash of the profile's XML text, used as the cache key; zero together with a null _xml
        /// marks a profile that has not yet been cached.
        /// </summary>
        private int _hash;

        /// <summary>
        /// XML string written by SerializeToXml; once it is set, later changes to the object do not
        /// alter the output.
        /// </summary>
        private string _xml;

        #region /*          Attributes          */

        public EcInfoOd ObjectDictionary { get; set; }
        public EcInfoProfileId ProfileId { get; set; }
        public uint? ChannelCount { get; set; }
        public Dictionary<uint, string> DiagMessages { get; private set; }
        #endregion

        #region    ENI - Import/Export

        /// <summary>
        /// The loop breaks after the first node, so the list holds at most one profile.
        /// </summary>
        public static List<EcInfoProfile> DeserializeXml(
            EcSerializationInfo serInfo,
            XPathNodeIterator profileNodeIt)
        {
            var profiles = new List<EcInfoProfile>();
            while (profileNodeIt.MoveNext())
            {
                System.Diagnostics.Debug.Assert(profileNodeIt.Current != null, "profileNodeIt.Current != null");
                var profile = DeserializeXml(serInfo, profileNodeIt.Current);
                profiles.Add(profile);
                break;
            }
            return profiles;
        }

        /// <summary>
        /// When the cache is active, profiles with equal InnerXml hashes return the same instance,
        /// so a change to one returned profile is seen by every caller that got it.
        /// </summary>
        public static EcInfoProfile DeserializeXml(EcSerializationInfo serInfo, XPathNavigator profileNode)
        {
            int hash;

            if (EcEniEngineDefaults.DisableMergeMdpProfileOnRequrest)
            {
                return DeserializeXmlNoCache(serInfo, profileNode);
            }

            // Calculate and check hash
            hash = profileNode.InnerXml.GetHashCode();

            // Has this profile already been read from the eni? (Check by comparing hashes)
            var res = Cache.FirstOrDefault(e => e._hash == hash);
            if (res != null) return res;

            // Deserialize from xml
            res = DeserializeXmlNoCache(serInfo, profileNode);
            // The key is the hash of the source InnerXml, while _xml below is the re-serialized
            // form of the parsed data.
            res._hash = hash;

            // Save xml of original profile
            res._xml = res.SerializeToXmlStr();

            // Save deserialized profile in cache
            Cache.Add(res);

            return res;
        }

        /// <summary>
        /// Builds a fresh profile without touching the cache; serInfo supplies the slave
        /// configuration used to resolve file references.
        /// </summary>
        private static EcInfoProfile DeserializeXmlNoCache(EcSerializationInfo serInfo, XPathNavigator profileNode)
        {
            var cfg = serInfo.SlaveConfiguration;
            var profile = new EcInfoProfile();

            var profileNoNode = profileNode.SelectSingleNode("ProfileNo");
            if (profileNoNode != null)
            {
                profile.ProfileId = profile.ProfileId.Parse(profileNoNode.Value);
            }

            var channelInfoNode = profileNode.SelectSingleNode("ChannelInfo");
            var channelCount = profileNode.SelectSingleNode("ChannelCount");
            // An explicit ChannelCount takes precedence; only without it can ChannelInfo/ProfileNo
            // replace the profile number read above.
            if (channelCount != null)
            {
                profile.ChannelCount = EcXmlUtility.ParseUint(channelCount.Value, null, null);
            }
            else if (channelInfoNode != null)
            {
                profileNoNode = channelInfoNode.SelectSingleNode("ProfileNo");
                if (profileNoNode != null) profile.ProfileId = profile.ProfileId.Parse(profileNoNode.Value);
            }

            var dictionaryNode = profileNode.SelectSingleNode("Dictionary");
            var dictionaryFileNode = profileNode.SelectSingleNode("DictionaryFile");
            // A DictionaryFile that resolves replaces any inline Dictionary node; if the lookup
            // returns null, the inline node, possibly null, is used.
            if (dictionaryFileNode != null)
            {
                var filename = dictionaryFileNode.Value;
                var reference = cfg.Id.DeviceData.LookupObjectDictionaryReference(filename);
                if (reference != null)
                {
                    dictionaryNode = reference.XmlNode;
                }
            }
            profile.ObjectDictionary = EcInfoOd.DeserializeXml(serInfo, dictionaryNode);

            var diagMsgNode = profileNode.SelectSingleNode("DiagMessages");
            var diagFileNode = profileNode.SelectSingleNode("DiagFile");
            // DiagFile follows the same rule: a resolved reference overrides inline DiagMessages.
            if (diagFileNode != null)
            {
                var filename = diagFileNode.Value;
                var reference = cfg.Id.DeviceData.LookupDiagFileReference(filename);
                if (reference != null)
                {
                    diagMsgNode = reference.XmlNode;
                }
            }
            DeserializeDiagMessages(serInfo, diagMsgNode, profile);

            return profile;
        }

        /// <summary>
        /// Fills profile.DiagMessages from DiagMessage children, keyed by a TextId parsed as hex.
        /// </summary>
        private static void DeserializeDiagMessages(
            EcSerializationInfo serInfo, XPathNavigator diagNode, EcInfoProfile profile)
        {
            if (diagNode == null) return;
            var dtNodeIt = diagNode.Select("DiagMessage");
            while (dtNodeIt.MoveNext())
            {
                System.Diagnostics.Debug.Assert(dtNodeIt.Current != null, "dtNodeIt.Current != null");
                uint textId = 0;
                string msgText = null;

                var treeWalker = dtNodeIt.Current;
                // A DiagMessage without children ends the whole method, so later messages are not
                // read.
                if (!treeWalker.MoveToFirstChild()) return;
                do
                {
                    var nodeName = dtNodeIt.Current.Name;
                    if (nodeName.Equals("TextId"))
                    {
                        textId = EcXmlUtility.ParseHexInt(dtNodeIt.Current.Value, null, null);
                    }
                    if (nodeName.Equals("MessageText"))
                    {
                        var lcId = dtNodeIt.Current.GetAttribute("LcId", "");
                        var value = dtNodeIt.Current.Value;
                        // The first MessageText is the fallback; one whose LcId equals
                        // serInfo.LanguageTag replaces it. For example, with texts tagged en and
                        // de and LanguageTag "de", the de text is kept.
                        if (msgText == null) msgText = value;
                        if (!string.IsNullOrEmpty(lcId) && lcId.Equals(serInfo.LanguageTag))
                        {
                            msgText = value;
                        }
                    }
                } while (treeWalker.MoveToNext());

                // Add message to diagnostic messages
                if (textId > 0 && msgText != null)
                {
                    if (!profile.DiagMessages.ContainsKey(textId))
                        profile.DiagMessages.Add(textId, msgText);
                }
            }
        }

        public static void SerializeToXml(XmlWriter writer, List<EcInfoProfile> profileList)
        {
            foreach (var profile in profileList)
            {
                profile.SerializeToXml(writer);
            }
        }

        /// <summary>
        /// A profile built in code is serialized once, hashed and added to the cache; then the XML
        /// of the first cache entry with the same hash is written, so equal profiles share one XML
        /// string.
        /// </summary>
        public void SerializeToXml(XmlWriter writer)
        {
            if (EcEniEngineDefaults.DisableMergeMdpProfileOnRequrest)
            {
                SerializeToXmlNoCache(writer);
                return;
            }

            // Calculate and check hash (except if imported from eni, then _hash is already initialized)
            if (_hash == 0 && _xml == null)
            {
                _xml = SerializeToXmlStr();
                _hash = _xml.GetHashCode();
                Cache.Add(this);
            }

            var cachedprofile = Cache.FirstOrDefault(e => e._hash == _hash);
            // With no entry for this hash, nothing is written.
            if (cachedprofile == null) return;

            // Write cached xml
            writer.WriteRaw(cachedprofile._xml);
        }

        /// <summary>
        /// Renders the profile into an in-memory XmlDocument to obtain its XML as a string for
        /// hashing and raw output.
        /// </summary>
        private string SerializeToXmlStr()
        {
            var xmlDoc = new XmlDocument();
            using (var writer = xmlDoc.CreateNavigator().AppendChild())
            {
                SerializeToXmlNoCache(writer);
            }
            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// ProfileNo and ChannelCount are written only when set; DiagMessages is omitted when
        /// empty.
        /// </summary>
        private void SerializeToXmlNoCache(XmlWriter writer)
        {
            writer.WriteStartElement("Profile");

            if (ProfileId != EcInfoProfileId.ENoProfile)
            {
                writer.WriteElementString("ProfileNo", ProfileId.GetName());
            }
            if (ChannelCount != null)
            {
                writer.WriteElementString("ChannelCount", ChannelCount.Value.ToString());
            }
            if (ObjectDictionary != null) { ObjectDictionary.SerializeToXml(writer); }
            SerializeDiagMessages(writer);

            writer.WriteEndElement();
        }

        private void SerializeDiagMessages(XmlWriter writer)
        {
            if (DiagMessages.Count > 0)
            {
                writer.WriteStartElement("DiagMessages");

                foreach (var dtMsg in DiagMessages)
                {
                    writer.WriteStartElement("DiagMessage");
                    writer.WriteElementString("TextId", dtMsg.Key.ToString());
                    writer.WriteElementString("MessageText", dtMsg.Value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }
        #endregion

        #region   Cloning

        /// <summary>
        /// Builds a new dictionary: each object is copied with its own DepthCopy, while data type
        /// values are added by reference.
        /// </summary>
        public EcInfoProfile DepthCopy()
        {
            // First call shallow copy
            var dst = ShallowCopy();

            // Deep copy all objects
            if (dst.ObjectDictionary != null)
            {
                foreach (var obj in ObjectDictionary.Objects)
                {
                    var newObj = obj.Value.DepthCopy();
                    dst.ObjectDictionary.Objects.Add(obj.Key, newObj);
                }

                // Copy all data types
                foreach (var dt in ObjectDictionary.DataTypes)
                {
                    dst.ObjectDictionary.DataTypes.Add(dt.Key, dt.Value);                    
                }
            }
            return dst;
        }

        /// <summary>
        /// MemberwiseClone also copies _hash and _xml and shares the DiagMessages dictionary with
        /// the source, so the copy writes the source's cached XML; only ObjectDictionary is
        /// replaced, by an empty one.
        /// </summary>
        public EcInfoProfile ShallowCopy()
        {
            var cloned = (EcInfoProfile)MemberwiseClone();
            if (ObjectDictionary != null)
            {
                cloned.ObjectDictionary = new EcInfoOd { DataTypes = new EcInfoOdDataTypeMap(), Objects = new EcInfoOdItemMap() };
            }
            return cloned;
        }
        #endregion
    }
}
