/*
 * Scope values for features: Farm is 1, and Site follows as 2.
 */
namespace TelroDor.ToolClasses
{
    public enum FeatureScope { Farm = 1, Site }
}
