/*
 * Builds a master data file in memory byte by byte and checks that MDLoader reads back its single
 * alliance role record, leaves the members written as null byte markers null, and consumes the
 * stream exactly. It then checks MDCollection lookups by id, index and enum key.
 */
using System.IO;
using System.Linq;
using GameStaticData;
using Xunit;

namespace Game.Tests
{
	public class MasterDataTests
	{
		[Fact]
		public void MasterDataFileGivesItsRecordsBack()
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			foreach (uint word in new uint[] { 1970031547u, 3733351929u, 2371608299u, 2553942204u, 0, 0, 0, 0 })
				writer.Write(word);
			writer.Write(0);                  // shared reference table: empty
			writer.Write((byte)2);            // MDMain inline
			writer.Write(new byte[7]);        // the 7 members before AllianceRoles: null
			writer.Write((byte)2);            // AllianceRoles: one record
			writer.Write(1);
			writer.Write((byte)2);
			writer.Write((byte)1);
			writer.Write("ALLIANCE_ROLE_LEADER");
			writer.Write(new byte[] { 1, 1, 1, 1, 1, (byte)EAllianceRole.Leader });
			writer.Write(new byte[27]);       // the 27 members after it: null
			writer.Write(0);                  // preload blocks: none
			stream.Position = 0;

			MDMain main = MDLoader.Load(new BinaryReader(stream));

			MDAllianceRole leader = main.AllianceRoles.GetByKey(EAllianceRole.Leader);
			Assert.Equal("ALLIANCE_ROLE_LEADER", leader.DisplayName);
			Assert.True(leader.CanKick);
			Assert.Null(main.Units);
			// Asserts that the loader read every byte written, so a member count off by one in
			// either direction fails here.
			Assert.Equal(stream.Length, stream.Position);
		}

		[Fact]
		public void CollectionsFindRecordsByIdIndexAndKey()
		{
			var bosses = new MDCollection<MDBossTableData>();
			bosses.Add(new MDBossTableData { Id = 7 });
			bosses.Add(new MDBossTableData { Id = 3 });
			Assert.Equal(3, bosses.GetById(3).Id);
			// A missing id gives null instead of throwing.
			Assert.Null(bosses.GetById(5));
			// Index and GetLast follow insertion order, not id order: index 0 is id 7 even though
			// 3 is smaller.
			Assert.Equal(7, bosses.GetByIndex(0).Id);
			Assert.Equal(3, bosses.GetLast().Id);
			Assert.Equal(new[] { 7, 3 }, bosses.Select(b => b.Id));

			var costs = new MDCollection<EResourceType, MDResourceAmount>();
			costs.Add(new MDResourceAmount { Id = EResourceType.Premium, Amount = 5 });
			costs.Add(new MDResourceAmount { Id = EResourceType.GrindResource, Amount = 2 });
			Assert.True(costs.ContainsKey(EResourceType.Premium));
			Assert.Null(costs.GetByKey(EResourceType.Coolant));
			Assert.Equal(2, costs.GetByKey(EResourceType.GrindResource).Amount);
			// Keys also keep insertion order.
			Assert.Equal(new[] { EResourceType.Premium, EResourceType.GrindResource }, costs.Keys);
			Assert.Equal(2, costs.Count);
			// Enumerating the records sums 5 + 2 = 7.
			Assert.Equal(7, costs.Sum(c => c.Amount));
		}
	}
}
