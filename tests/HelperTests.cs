using System.Collections.Generic;
using System.Linq;
using Solredex.CC.DigitalHelper;
using Solredex.CC.MainModel;
using Xunit;

namespace Solredex.CC.Tests
{
    public class HelperTests
    {
        private class WebAccount
        {
            public long AccountID { get; set; }
            public string UserIdentity { get; set; }
            public int? Creator { get; set; }
            public string AvatorPath { get; set; }
        }

        [Fact]
        public void GroupComparerCollapsesSameGroupID()
        {
            var l_groups = new List<CarteGroup>
            {
                new CarteGroup { GroupID = 1, GroupName = "a" },
                new CarteGroup { GroupID = 1, GroupName = "b" },
                new CarteGroup { GroupID = null },
                new CarteGroup { GroupID = null },
                null
            };
            Assert.Equal(3, l_groups.Distinct(new GroupComparer()).Count());
            Assert.False(new GroupComparer().Equals(l_groups[0], null));
        }

        [Fact]
        public void CopyObjectCopiesSameNamedProperties()
        {
            var l_account = (AccountInfoModel)Generic.copyObject2Vo(new WebAccount { AccountID = 1002, UserIdentity = "lisi", Creator = 5, AvatorPath = "x" }, new AccountInfoModel());
            Assert.Equal(1002, l_account.AccountID);
            Assert.Equal("lisi", l_account.UserIdentity);
            Assert.Equal(5, l_account.Creator);
        }

        [Fact]
        public void ConvertersFallBack()
        {
            Assert.Equal("", DigitalConvert.ToString(null, ""));
            Assert.Equal("7", DigitalConvert.ToString(7, ""));
            Assert.Empty(ImageConvert.BindImageByte("/no/such/file.png"));
        }
    }
}
