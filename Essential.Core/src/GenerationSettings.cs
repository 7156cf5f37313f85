namespace Essential.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Provides options for the parser that generated the model
    /// </summary>
    [Serializable]
    public class GenerationSettings : Dictionary<string, Object>, IGenerationSettings
    {
        /// <summary>
        /// Deserialization constructor; the Dictionary base restores the stored key-value pairs, so
        /// a [Serializable] subclass needs it to be read back.
        /// </summary>
        public GenerationSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GenerationSettings class.
        /// </summary>
        public GenerationSettings()
        {
        }
    }
}
