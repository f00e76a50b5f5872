using System;
using System.IO;
using System.Linq;
using Solredex.CC.LoginService;
using Solredex.CC.MainModel;
using Solredex.CC.MainService;
using Xunit;

namespace Solredex.CC.Tests
{
    //在真实的SQLite文件上测试，表用App.CreateLoadSQLiteDB中的建表语句
    public class DalTests
    {
        private static string NewDatabase(string createSql)
        {
            string l_path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            new CreateSqliteDataTable(l_path).CreateTable(createSql);
            return l_path;
        }

        [Fact]
        public void UserInfoCreateReplacesTheCarteRow()
        {
            UserInfoDAL l_dal = new UserInfoDAL(NewDatabase("CREATE TABLE UserInfo(CarteID INTEGER,Carte BLOB)"));
            l_dal.Create(new CarteInfoModel { CarteID = 1001, Carte = new byte[] { 1 } });
            l_dal.Create(new CarteInfoModel { CarteID = 1002, Carte = new byte[] { 5 } });
            l_dal.Create(new CarteInfoModel { CarteID = 1001, Carte = new byte[] { 2, 3 } });

            var l_list = l_dal.GetListArray("CarteID=1001");
            Assert.Single(l_list);
            Assert.Equal(new byte[] { 2, 3 }, l_list[0].Carte);
            Assert.Equal(2, l_dal.GetListArray(string.Empty).Count);
        }

        [Fact]
        public void LoginRecordAddsAndDeletesByIdentity()
        {
            LoginRecordDAL l_dal = new LoginRecordDAL(NewDatabase(LoginRecordDAL.CreateTableSql));
            l_dal.Add(new AccountInfoModel { UserIdentity = "zhangsan", Password = new byte[] { 7 }, Isrp = 1, ActiveState = 4 });
            l_dal.Add(new AccountInfoModel { UserIdentity = "lisi", Password = new byte[0], Isrp = 0, ActiveState = 1 });
            l_dal.Delete("lisi");

            var l_list = l_dal.GetListArray(string.Empty);
            Assert.Single(l_list);
            Assert.Equal("zhangsan", l_list[0].UserIdentity);
            Assert.Equal(new byte[] { 7 }, l_list[0].Password);
            Assert.Equal(1, l_list[0].Isrp);
            Assert.Equal(4, l_list[0].ActiveState);
        }

        [Fact]
        public void MainWindowRemindQueryFindsTodaysReminders()
        {
            RemindDAL l_dal = new RemindDAL(NewDatabase("CREATE TABLE Remind(ID INTEGER PRIMARY KEY AUTOINCREMENT,Title TEXT,Type INTEGER,Week INTEGER,RemindTime Datatime,Remarks TEXT,SoundFileUrl TEXT,CreateTime Datatime,IsOpen INTEGER)"));
            DateTime l_today = DateTime.Today;
            DateTime l_none = DateTime.MinValue.Date; //RemindControl：每天、每周不存日期
            int l_todayBit = 1 << (((int)l_today.DayOfWeek + 6) % 7); //周一1，周二2 ... 周日64
            int l_otherBit = 1 << (((int)l_today.DayOfWeek + 7) % 7);
            //按RemindControl的存法：星期只给每周，日期只给指定日期
            l_dal.Add(new RemindModel { Title = "daily", Type = 1, RemindTime = l_none.AddHours(9) });
            l_dal.Add(new RemindModel { Title = "dated", Type = 2, RemindTime = l_today.AddHours(10) });
            l_dal.Add(new RemindModel { Title = "weekly", Type = 3, Week = l_todayBit, RemindTime = l_none.AddHours(11) });
            l_dal.Add(new RemindModel { Title = "closed", Type = 1, RemindTime = l_none, IsOpen = 1 });
            l_dal.Add(new RemindModel { Title = "nextweek", Type = 2, RemindTime = l_today.AddDays(7).AddHours(10) });
            l_dal.Add(new RemindModel { Title = "otherday", Type = 3, Week = l_otherBit, RemindTime = l_none.AddHours(10) });

            //MainWindow.m_RemindAvatarTimer_Tick的查询条件
            DateTime todaytime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            DateTime datemax = todaytime.AddDays(1);
            var l_list = l_dal.GetListArray(" IsOpen='0' and ((Type='1') or (RemindTime between '" + todaytime.Date.ToString("yyyy-MM-dd") + "' and '" + datemax.Date.ToString("yyyy-MM-dd") + "') or (Week & '" + l_todayBit + "')) ");

            Assert.Equal(new[] { "daily", "dated", "weekly" }, l_list.Select(r => r.Title).ToArray());
            Assert.Equal(10, l_list[1].RemindTime.Hour);
            l_dal.Delete(l_list[0].ID);
            Assert.Equal(5, l_dal.GetListArray(string.Empty).Count);
        }

        [Fact]
        public void IndividualTaskAddsListsAndDeletes()
        {
            IndividualTaskDAL l_dal = new IndividualTaskDAL(NewDatabase("CREATE TABLE IndividualTask(ID INTEGER PRIMARY KEY AUTOINCREMENT,Title TEXT,IndividualTaskTime Datatime,Remarks TEXT)"));
            l_dal.Add(new IndividualTaskModel { Title = "later", IndividualTaskTime = DateTime.Today.AddHours(15), Remarks = "r" });
            l_dal.Add(new IndividualTaskModel { Title = "sooner", IndividualTaskTime = DateTime.Today.AddHours(9) });

            var l_list = l_dal.GetListArray(string.Empty);
            Assert.Equal(new[] { "sooner", "later" }, l_list.Select(t => t.Title).ToArray());
            Assert.Equal("r", l_list[1].Remarks);
            l_dal.Delete(l_list[0].ID);
            Assert.Equal("later", Assert.Single(l_dal.GetListArray(string.Empty)).Title);
        }
    }
}
