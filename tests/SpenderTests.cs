using System.Collections.Generic;
using Decal.Adapter.Wrappers;
using Melreno.DecalDev.Plugins.XPender;
using Xunit;

// Strength stands at level 2 with 120 XP, of 20 * n * (n + 1) at level n; 800 XP is unassigned.
public class SpenderTests
{
	readonly Spender spender = new Spender();
	int reports;

	public SpenderTests()
	{
		spender.Load();
		spender.Core.CharacterFilter.Login();
		// Hooked after Login, so reports counts only calls of CharacterFilter.Spend, one for each
		// XP add through the game.
		spender.Core.CharacterFilter.ChangeExperience += (sender, args) => ++reports;
	}

	string Text(string name) => ((StaticWrapper)spender.Controls[name]).Text;

	List<string> Items(string name) => ((ChoiceWrapper)spender.Controls[name]).Text;

	void Use(string name, int n = 0) => spender.Controls[name].Use(n);

	[Fact]
	public void ListsOfferOnlyTheGamesOwnEntries()
	{
		Assert.Equal(new[] { "Maximum Health", "Maximum Stamina", "Maximum Mana" }, Items("chVital"));
		Assert.Equal(6, Items("chAttrib").Count);
		Assert.Equal(new[] { "Melee Defense", "Missile Defense", "Arcane Lore" }, Items("chSkill"));
	}

	[Fact]
	public void UnassignedXpShowsAtLoginAndAtEachChange()
	{
		Assert.Equal("800", Text("stUnspentXP"));
		spender.Host.Actions.AddVitalExperience((VitalType)1, 50);
		Assert.Equal("750", Text("stUnspentXP"));
	}

	[Fact]
	public void PickShowsTheItemAndSpansItsTable()
	{
		Use("chAttrib", 0);
		Assert.Equal(new[] { "Strength", "2", "120" }, new[] { Text("stSelected"), Text("stLevel"), Text("stXP") });
		SliderWrapper slider = (SliderWrapper)spender.Controls["slInc"];
		// Maximum 10 is the last of the table's 11 levels, and the slider starts at the current
		// level.
		Assert.Equal(new[] { 10, 2 }, new[] { slider.Maximum, slider.SliderPostition });
		// Trained Missile Defense: level 4, 600 XP of 30 * n * (n + 1); specialized Arcane Lore: 3, 180 of 15 * n * (n + 1).
		foreach ((int skill, string cost) in new[] { (1, "300"), (2, "270") })
		{
			// Items 1 and 2 of chSkill are Missile Defense and Arcane Lore. Level 5 costs 30*5*6 -
			// 600 = 300 and 15*5*6 - 180 = 270.
			Use("chSkill", skill);
			Use("slInc", 5);
			Assert.Equal(cost, Text("stXP2"));
		}
	}

	[Fact]
	public void SliderPreviewsTheTargetLevelAndItsCost()
	{
		Use("chAttrib", 0);
		Use("slInc", 5);
		// 20*5*6 = 600, less the 120 held, gives 480.
		Assert.Equal(new[] { "5", "480" }, new[] { Text("stLevel2"), Text("stXP2") });
	}

	[Fact]
	public void SpendRaisesThePickThroughTheGame()
	{
		Use("chAttrib", 0);
		Use("slInc", 5);
		Use("btnSpend");
		Assert.Equal(600, spender.Host.Actions.AttributeTotalXP[(AttributeType)1]);
		// 800 - 480 leaves 320.
		Assert.Equal(new[] { "5", "600", "320" }, new[] { Text("stLevel"), Text("stXP"), Text("stUnspentXP") });
	}

	[Fact]
	public void SpendRefusesUntrainedSkillsLevelsNotAboveAndCostsAboveTheUnassignedXp()
	{
		Use("chSkill", 0);
		Assert.Equal("Untrained Skill", Text("stSelected"));
		Use("slInc", 5);
		Use("btnSpend");
		Use("chAttrib", 0);
		// Level 2 is the current level and 1 lies below it. Level 10 costs 20*10*11 - 120 = 2080,
		// above the 800 unassigned.
		foreach (int level in new[] { 2, 1, 10 })
		{
			Use("slInc", level);
			Use("btnSpend");
		}
		Assert.Equal(0, reports);
	}
}
