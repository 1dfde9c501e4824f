/*
 * Feeds literal text straight into the CSV unit reader and the server reply splitter, without
 * starting the program or a server.
 */
using System.Collections.Generic;
using Xunit;

public class DataTests
{
	[Fact]
	public void UnitsTableGroupsLevelRowsUnderTheirUnit()
	{
		// Two rows share uniqueID 100, so they become one Knight with two levels; 101 becomes a
		// second unit.
		List<UnitData> units = CSVReader.ReadUnitsData(
			"uniqueID,unitName,prefab,unitRarity,area,damage,health,coinsPrice\n" +
			"100,Knight,Light/Knight,Common,0,10,100,0\n" +
			"100,Knight,Light/Knight,Common,0,12.5,120,50\n" +
			"101,Archer,Light/Archer,Rare,1,8,90,0\n");
		Assert.Equal(2, units.Count);
		Assert.Equal(new[] { 100, 101 }, new[] { units[0].uniqueID, units[1].uniqueID });
		Assert.Equal(Rarity.Rare, units[1].unitRarity);
		Assert.Equal(2, units[0].levelData.Count);
		Assert.Equal(12.5f, units[0].levelData[1].damage);
		Assert.Equal(50, units[0].levelData[1].coinsPrice);
	}

	[Fact]
	public void ServerReplyKeepsPairsAndTheLastOfARepeatedKey()
	{
		// "broken" has no colon and "a:b:c" has two, so both are dropped. coins appears twice and
		// the later 25 wins, which leaves two keys.
		Dictionary<string, string> reply = DatabaseHandler.SplitDataFromRequest("status:success;coins:10;broken;a:b:c;coins:25;");
		Assert.Equal("success", reply["status"]);
		Assert.Equal("25", reply["coins"]);
		Assert.Equal(2, reply.Count);
	}
}
