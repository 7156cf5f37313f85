using System;
using Essential.Core;

namespace Essential.Runtime.Plugins
{
    /// <summary>
    /// Settings stored in the base dictionary under string keys.
    /// </summary>
    public class PluginGeneratorSettings : GenerationSettings
    {
        public PluginGeneratorSettings()
            : base()
        {
        }

        public PluginGeneratorSettings(String outputPath)
            : base()
        {
            OutputPath = outputPath;
        }

        /// <summary>
        /// Parameter (Setting) that contains the Output Path for the genated code. 
        /// </summary>
        /// <remarks>
        /// Asigns the proper key for the internal dictionary holding the setting
        /// </remarks>
        public String OutputPath
        {
            get
            {
                // Throws when OUTPUT_PATH was never set, because ToString is called on the stored
                // value.
                return this["OUTPUT_PATH"].ToString();
            }
            set
            {
                this["OUTPUT_PATH"] = value;
            }
        }
    }
}
