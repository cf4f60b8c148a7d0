using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;


namespace DecryptionExpertFramework
{
    public static class DefUtils
    {
        /// <summary>
        /// Gets the config properties.
        /// </summary>
        /// <param name="configFileName">Name of the config file.</param>
        public static Dictionary<string, string> GetConfigProperties(string configFileName)
        {
            Dictionary<string, string> configProperties = new Dictionary<string, string>(); 
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configFileName);
            XmlNodeList properties = doc.SelectNodes("/config/Properties/Property");
            string propertyValue;
            string[] keyWordList;
            foreach (XmlNode property in properties)
            {
                propertyValue = property.OuterXml;
                keyWordList = propertyValue.Split("\"".ToCharArray());
                configProperties.Add(keyWordList[1], keyWordList[3]);
            }
            return configProperties;
        }

        public static void UpdateConfigFile(string configFileName, ref string decryptedCaptureFileName)
        {
            string tempCaptureFileName=Path.GetTempPath()+"Temp.cap";
            if (File.Exists(tempCaptureFileName))
            {
                File.Delete(tempCaptureFileName);
            }
            File.Create(tempCaptureFileName).Dispose();
            File.Copy(decryptedCaptureFileName, tempCaptureFileName, true);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configFileName);
            XmlNodeList properties = doc.SelectNodes("/config/Properties/Property");
            foreach (XmlNode property in properties)
            {
                if (property.Attributes[0].Value == "EncryptedCaptureFile")
                {
                    property.Attributes[1].Value = tempCaptureFileName;
                    break;
                }
            }
            doc.Save(configFileName);
            properties = null;
            doc = null;
        }
    }
}
