using System;

namespace TelroDor.ToolClasses
{
    /// <summary>
    /// Holds one feature read from a package's feature.xml.
    /// </summary>
    public class Feature
    {
        public String FeatureID
        {
            get;
            set;
        }
        public String FeatureTitle
        {
            get;
            set;
        }
        public FeatureScope Scope
        {
            get;
            set;
        }
        public String SolutionID
        {
            get;
            set;
        }
    }
}
