/*
 * Data-access classes for three more SQLite files, built on the positional parameters of
 * SqliteDAL. They provide a card store that replaces by CarteID, plus reminder and personal-task
 * tables with add, delete by ID and filtered listing. Times are written as yyyy-MM-dd HH:mm:ss
 * text and read back as DateTime.
 */
using System;
using System.Collections.Generic;
using Solredex.CC.LoginService;
using Solredex.CC.MainModel;

namespace Solredex.CC.MainService
{
    /// <summary>
    /// 本地名片信息（info.db）
    /// </summary>
    public class UserInfoDAL : SqliteDAL
    {
        public UserInfoDAL(string path) : base(path) { }

        //生成名片信息，替换同一CarteID的记录
        public void Create(CarteInfoModel model)
        {
            // Both statements run in one command and share @p0, so every earlier row for this
            // CarteID is deleted before the insert, leaving exactly one row for it.
            ExecuteNonQuery("delete from UserInfo where CarteID=@p0;insert into UserInfo(CarteID,Carte) values(@p0,@p1)", model.CarteID, model.Carte);
        }

        public List<CarteInfoModel> GetListArray(string strWhere)
        {
            // CarteID is read as Int64 and narrowed to int; Carte stays as raw bytes.
            return Query(Select("UserInfo", strWhere), r => new CarteInfoModel
            {
                CarteID = (int)Value<long>(r, "CarteID"),
                Carte = Value<byte[]>(r, "Carte")
            });
        }
    }

    /// <summary>
    /// 提醒（remin.db）
    /// </summary>
    public class RemindDAL : SqliteDAL
    {
        public RemindDAL(string path) : base(path) { }

        public void Add(RemindModel model)
        {
            // CreateTime is stamped from the clock in the same text format as RemindTime, so both
            // read back as DateTime; Type, Week and IsOpen are stored as given.
            ExecuteNonQuery("insert into Remind(Title,Type,Week,RemindTime,Remarks,SoundFileUrl,CreateTime,IsOpen) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7)",
                model.Title, model.Type, model.Week, model.RemindTime.ToString("yyyy-MM-dd HH:mm:ss"), model.Remarks, model.SoundFileUrl, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), model.IsOpen);
        }

        public void Delete(int id)
        {
            // Add never writes ID, so the ID values matched here come from the table itself.
            ExecuteNonQuery("delete from Remind where ID=@p0", id);
        }

        public List<RemindModel> GetListArray(string strWhere)
        {
            // NULL integers read as 0, which for IsOpen means open and for Type matches none of
            // the documented kinds; NULL times read as DateTime.MinValue.
            return Query(Select("Remind", strWhere), r => new RemindModel
            {
                ID = (int)Value<long>(r, "ID"),
                Title = Value<string>(r, "Title"),
                Type = (int)Value<long>(r, "Type"),
                Week = (int)Value<long>(r, "Week"),
                RemindTime = Value<DateTime>(r, "RemindTime"),
                Remarks = Value<string>(r, "Remarks"),
                SoundFileUrl = Value<string>(r, "SoundFileUrl"),
                CreateTime = Value<DateTime>(r, "CreateTime"),
                IsOpen = (int)Value<long>(r, "IsOpen")
            });
        }
    }

    /// <summary>
    /// 个人任务（individualtask.db）
    /// </summary>
    public class IndividualTaskDAL : SqliteDAL
    {
        public IndividualTaskDAL(string path) : base(path) { }

        public void Add(IndividualTaskModel model)
        {
            ExecuteNonQuery("insert into IndividualTask(Title,IndividualTaskTime,Remarks) values(@p0,@p1,@p2)",
                model.Title, model.IndividualTaskTime.ToString("yyyy-MM-dd HH:mm:ss"), model.Remarks);
        }

        public void Delete(int id)
        {
            ExecuteNonQuery("delete from IndividualTask where ID=@p0", id);
        }

        public List<IndividualTaskModel> GetListArray(string strWhere)
        {
            // Tasks come back in ascending time order; the zero-padded text sorts the same as
            // chronological order because the most significant fields come first.
            return Query(Select("IndividualTask", strWhere) + " order by IndividualTaskTime", r => new IndividualTaskModel
            {
                ID = (int)Value<long>(r, "ID"),
                Title = Value<string>(r, "Title"),
                IndividualTaskTime = Value<DateTime>(r, "IndividualTaskTime"),
                Remarks = Value<string>(r, "Remarks")
            });
        }
    }
}
