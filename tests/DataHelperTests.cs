using System;
using System.Data;
using MySqlDAL;
using Xunit;

namespace Tests
{
    public class DataHelperTests
    {
        [Fact]
        public void ToStringNew_GivesEmptyForNullAndDbNull()
        {
            Assert.Equal("", ((object)null).ToStringNew());
            Assert.Equal("", DBNull.Value.ToStringNew());
            Assert.Equal("12", 12.ToStringNew());
        }
    }
}
