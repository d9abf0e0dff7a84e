/*
 * Groups three boolean options for PS output under the "ps-output" settings key. Each option is a
 * static BoolProperty descriptor, shared by every instance, and each accessor passes the current
 * instance to that descriptor's GetValue or SetValue. Properties and SerializedProperties return
 * the same array, so every option listed is also serialized.
 */
namespace Dalronia.Configuration
{
    #region PsOutputOptions

    internal class PsOutputOptions : SettingsBase
    {
        // Options for 'ps-output'
        private static readonly BoolProperty subsetFontsProperty = new BoolProperty("subset-fonts", 0, true)
        {
            DisplayName = "Subset Fonts",
            Description = "Subset Fonts",
            Category = "PS Output Options"
        };
        private static readonly BoolProperty embedFontsType1Property =
            new BoolProperty("embed-fonts-type-1", 1, true)
            {
                DisplayName = "Embed Fonts Type 1",
                Description = "Embed Fonts Type 1",
                Category = "PS Output Options"
            };
        private static readonly BoolProperty embedTrueTypeFontsProperty =
            new BoolProperty("embed-true-type-fonts", 2, true)
            {
                DisplayName = "Embed True Type fonts",
                Description = "Embed True Type fonts",
                Category = "PS Output Options"
            };

        /// <summary>
        /// A new option must be added to this array as well, or it is absent from both Properties
        /// and SerializedProperties.
        /// </summary>
        private static readonly SettingsProperty[] allProperties = { subsetFontsProperty, embedFontsType1Property, embedTrueTypeFontsProperty };


        public PsOutputOptions()
            : base("ps-output")
        {
        }

        /// <summary>
        /// Uses the same "ps-output" key as the parameterless constructor and also hands the parent
        /// to the base.
        /// </summary>
        public PsOutputOptions(SettingsBase parent)
            : base("ps-output", parent)
        {
        }


        /// <summary>
        /// If true, fonts will be subset in PS output.
        /// </summary>
        public bool SubsetFonts
        {
            get { return subsetFontsProperty.GetValue(this); }
            set { subsetFontsProperty.SetValue(this, value); }
        }

        /// <summary>
        /// If true, type 1 fonts will be embedded in PS output.
        /// </summary>
        public bool EmbedFontsType1
        {
            get { return embedFontsType1Property.GetValue(this); }
            set { embedFontsType1Property.SetValue(this, value); }
        }

        /// <summary>
        /// If true, true type fonts will be embedded in PS output.
        /// </summary>
        public bool EmbedTrueTypeFonts
        {
            get { return embedTrueTypeFontsProperty.GetValue(this); }
            set { embedTrueTypeFontsProperty.SetValue(this, value); }
        }

        protected override SettingsProperty[] Properties
        {
            get { return allProperties; }
        }

        /// <summary>
        /// Returning the same array as Properties means no option is left out of serialization.
        /// </summary>
        protected override SettingsProperty[] SerializedProperties
        {
            get { return allProperties; }
        }
    }

    #endregion
}
