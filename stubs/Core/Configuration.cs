// Working replacement of the platform framework (stubs/, see README): configurations of the subsystems,
// read from App_Data/<name>.config (XML of the configuration's class).
using System;
using System.IO;
using System.Xml.Serialization;

namespace Welririx.Core.ConfigurationNew
{
    public class ConfigContext
    {
        readonly string m_folder;

        public ConfigContext(string folder)
        {
            m_folder = folder;
        }

        /// <summary>The configuration of the subsystem ("Billing" gives a BillingConfig).</summary>
        public object GetConfig(string name)
        {
            Type type = Type.GetType("Welririx.Core.ConfigurationNew.Derived." + name + "." + name + "Config");
            using (FileStream file = File.OpenRead(Path.Combine(m_folder, name + ".config")))
            {
                return new XmlSerializer(type).Deserialize(file);
            }
        }
    }
}

namespace Welririx.Core.ConfigurationNew.Derived.Billing
{
    public class BillingConfig
    {
        public BillingConfig()
        {
            MaximumRecords = new MaximumRecordsConfig();
        }

        public MaximumRecordsConfig MaximumRecords { get; set; }
    }

    public class MaximumRecordsConfig
    {
        /// <summary>The most bills the adjustment package screen loads.</summary>
        [XmlAttribute]
        public int PackagedAdjustmentBills { get; set; }
    }
}
