/*
 * Plain data record for one solution package: its ID, a version flag, its server install state,
 * the chosen action, its features and its package path.
 */
using System;
namespace TelroDor.ToolClasses
{
    public enum InstallAction
    {
        /// <summary>
        /// Numbering starts at 1, so an unset InstallAction (0) matches no named action.
        /// </summary>
        Install = 1,
        Uninstall = 2,
        Update = 3,
        Repair = 4,
        Ignore = 5
    };

    public class Solution 
    {
        public String SolutionID
        {
            get;
            set;
        }
        public Boolean IsSharpoint14Solution
        {
            get;
            set;
        }
        public Boolean IsInstalledOnServer
        {
            get;
            set;
        }
        public InstallAction InstallActionToPerform
        {
            get;
            set;
        }
        public FeatureCollection<Feature> SolutionFeatures
        {
            get;
            set;
        }
        public String FullPathToWsp
        {
            get;
            set;
        }
    }
}
