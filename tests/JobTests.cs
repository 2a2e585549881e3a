using RimWorld;
using Xunit;

/// <summary>One test for each job of the mod.</summary>
public class JobTests : ModTest
{
    [Fact]
    public void StartUp_patches_the_generation_of_starting_pawns()
    {
        Part("TestChild", "TestAdult");

        var pawn = StartingPawnUtility.NewGeneratedStartingPawn();

        Assert.Equal("TestChild", pawn.story.Childhood.defName);
        Assert.Equal("TestAdult", pawn.story.Adulthood.defName);
    }
}
