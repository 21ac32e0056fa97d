// Bmob 云数据表的内存替代品：不是 Bmob SDK，这里连不上它的服务器。表存在本进程的内存里，
// 由本次运行中所有的 BmobUnity 共用，它们就是服务器。只有 src/ 调用到的成员。
using System;
using System.Collections.Generic;
using System.Linq;
using cn.bmob.exception;
using cn.bmob.http;
using cn.bmob.io;
using cn.bmob.response;
using UnityEngine;

namespace cn.bmob.io
{
    public class BmobInt
    {
        internal readonly int value;

        BmobInt(int value)
        {
            this.value = value;
        }

        public static implicit operator BmobInt(int value) => new BmobInt(value);

        public override string ToString() => value.ToString();
    }

    public class BmobInput
    {
        readonly Dictionary<string, object> row;

        internal BmobInput(Dictionary<string, object> row)
        {
            this.row = row;
        }

        public string getString(string key) => row.GetValueOrDefault(key) as string;
        public BmobInt getInt(string key) => row.GetValueOrDefault(key) as BmobInt;
    }

    public class BmobOutput
    {
        internal readonly Dictionary<string, object> row = new Dictionary<string, object>();

        /// <summary>
        /// 写入一列；值为 null 时什么也不写
        /// </summary>
        public void Put(string key, object value)
        {
            if (value != null)
            {
                row[key] = value;
            }
        }
    }

    public class BmobTable
    {
        public string objectId { set; get; }

        public virtual void readFields(BmobInput input)
        {
            objectId = input.getString("objectId");
        }

        public virtual void write(BmobOutput output, bool all)
        {
        }
    }

    public class BmobQuery
    {
        readonly Dictionary<string, object> equal = new Dictionary<string, object>();
        string order;
        int limit = int.MaxValue;

        public void WhereEqualTo(string column, object value)
        {
            equal[column] = value;
        }

        /// <summary>
        /// 按该列数值从高到低排序，没有该列的行排在最后
        /// </summary>
        public void OrderByDescending(string column)
        {
            order = column;
        }

        public void Limit(int count)
        {
            limit = count;
        }

        internal IEnumerable<Dictionary<string, object>> Run(List<Dictionary<string, object>> rows)
        {
            IEnumerable<Dictionary<string, object>> found = rows.Where(row => equal.All(e => Equals(row.GetValueOrDefault(e.Key), e.Value)));
            if (order != null)
            {
                found = found.OrderByDescending(row => (row.GetValueOrDefault(order) as BmobInt)?.value);
            }
            return found.Take(limit);
        }
    }
}

namespace cn.bmob.response
{
    public class QueryCallbackData<T>
    {
        public List<T> results;
    }

    public class CreateCallbackData
    {
    }

    public class UpdateCallbackData
    {
    }
}

namespace cn.bmob.exception
{
    public class BmobException : Exception
    {
        public BmobException(string message) : base(message)
        {
        }
    }
}

namespace cn.bmob.http
{
    public delegate void BmobCallback<T>(T response, BmobException exception);
}

namespace cn.bmob.api
{
    public class BmobUnity : MonoBehaviour
    {
        static readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>();

        /// <summary>
        /// 服务器连不上时为真：每个请求都以 BmobException 回调
        /// </summary>
        public static bool offline;

        static List<Dictionary<string, object>> Table(string name)
        {
            if (!tables.ContainsKey(name))
            {
                tables[name] = new List<Dictionary<string, object>>();
            }
            return tables[name];
        }

        /// <summary>
        /// 有错误信息时以 BmobException 回调并返回真
        /// </summary>
        static bool Refused<T>(BmobCallback<T> callback, string message)
        {
            if (message != null)
            {
                callback(default, new BmobException(message));
            }
            return message != null;
        }

        static string Unreachable => offline ? "服务器不可达" : null;

        public void Find<T>(string table, BmobQuery query, BmobCallback<QueryCallbackData<T>> callback) where T : BmobTable, new()
        {
            if (Refused(callback, Unreachable))
            {
                return;
            }
            List<T> results = query.Run(Table(table)).Select(row =>
            {
                T found = new T();
                found.readFields(new BmobInput(row));
                return found;
            }).ToList();
            callback(new QueryCallbackData<T> { results = results }, null);
        }

        public void Create(string table, BmobTable data, BmobCallback<CreateCallbackData> callback)
        {
            if (Refused(callback, Unreachable))
            {
                return;
            }
            BmobOutput output = new BmobOutput();
            data.write(output, true);
            output.row["objectId"] = Guid.NewGuid().ToString("N").Substring(0, 10);
            Table(table).Add(output.row);
            callback(new CreateCallbackData(), null);
        }

        /// <summary>
        /// 把 data 写出的列放进该行，其余列不变
        /// </summary>
        public void Update(string table, string objectId, BmobTable data, BmobCallback<UpdateCallbackData> callback)
        {
            Dictionary<string, object> row = Table(table).Find(r => Equals(r["objectId"], objectId));
            if (Refused(callback, Unreachable ?? (row == null ? "找不到 objectId 为 " + objectId + " 的行" : null)))
            {
                return;
            }
            BmobOutput output = new BmobOutput();
            data.write(output, false);
            foreach (KeyValuePair<string, object> column in output.row)
            {
                row[column.Key] = column.Value;
            }
            callback(new UpdateCallbackData(), null);
        }
    }
}
