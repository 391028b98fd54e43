using NetFloorTool.Device;
using Xunit;

namespace NetFloorTool.Tests
{
    public class NumberRuleTests
    {
        [Fact]
        public void CardAndContactSplitUnitFromRoom()
        {
            CardInfo Card = new CardInfo { RoomNo = "30215" };
            Assert.Equal("3", Card.UnitNo);
            Assert.Equal("215", Card.RoomNo);
            Card.RoomNo = "215";
            Assert.Equal("", Card.UnitNo);
            Card.Type = "1";
            Assert.Equal("Manage", Card.RoomNo);

            ContactInfo Contact = new ContactInfo { RoomNo = "30215" };
            Assert.Equal("3", Contact.UnitNo);
            Assert.Equal("215", Contact.RoomNo);
            Assert.Equal("3-215", Contact.RoomNoInfoString);
            Contact.RoomNo = "215";
            Assert.Equal("", Contact.UnitNo);
            Assert.Equal("215", Contact.RoomNoInfoString);
        }
    }
}
