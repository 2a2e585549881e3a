/*
 * Enum with two choices: show by Title or by DefName.
 */
namespace RimworldScenarioBackstory
{
    public enum BackstoryDisplayMode
    {
        Title,
        DefName
    }
}
