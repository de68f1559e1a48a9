/*
 * Evaluates a tree of conditions against a dictionary of named variables and reports which leaf
 * checks failed. CalcCondition builds a fresh instance of the registered derived class for each
 * evaluation, hands it the variable map and the condition, and walks the tree recursively: And
 * nodes need every child true, and other nodes need any child true. Each leaf resolves its two
 * sides through ExtendValue, which decodes prefixed constants or reads a variable through the
 * derived GetVariableValue, and CalcCondition2 applies the operator. Failed leaves collect in
 * ErrorConditionList on that instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Conditions.Model.Shared;

namespace Conditions.Model.Shared
{
    /// <summary>
    /// 条件服务-抽象类
    /// </summary>
    public abstract class ConditionService
    {
        /// <summary>
        ///  异常的条件列表
        /// </summary>
        public List<ConditionCheck> ErrorConditionList { get; set; } = new List<ConditionCheck>();

        /// <summary>
        /// 服务异常文本
        /// </summary>
        public string ErrorText { get; set; } = string.Empty;

        /// <summary>
        /// 条件模型
        /// </summary>
        public ConditionModel Condition { get; set; }

        /// <summary>
        /// 变量字典
        /// </summary>
        public Dictionary<string, object> VariableMap { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Base for ConvertToDateTime, set eight hours past the epoch's midnight, so 0 seconds maps
        /// to this value itself and 3600 seconds to one hour later.
        /// </summary>
        private static DateTime _1970Begin = new DateTime(1970, 1, 1, 8, 0, 0);

        /// <summary>
        /// Factory shared by all callers. RegConditionService sets it, a later registration
        /// replaces an earlier one, and it must be set before CalcCondition runs.
        /// </summary>
        private static Func<ConditionService> Builder;

        /// <summary>
        /// 默认服务构造函数
        /// </summary>
        protected ConditionService()
        {
        }

        /// <summary>
        /// 获取数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="valueright"></param>
        /// <returns></returns>
        protected abstract List<T> GetArray<T>(object valueright);

        /// <summary>
        /// Derived classes turn the text after an arrn: or arrt: prefix into a list of doubles or
        /// of strings, as ExtendValue asks.
        /// </summary>
        protected abstract List<T> GetList<T>(string txt);

        /// <summary>
        /// 计算包含运算
        /// </summary>
        /// <param name="newleft"></param>
        /// <param name="newright"></param>
        /// <returns></returns>
        protected abstract bool? CalcOperaHas(object newleft, object newright);

        /// <summary>
        /// 获取变量值
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="proplist"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public abstract object GetVariableValue(object parent, List<string> proplist, PropertyType type);

        /// <summary>
        /// 注册条件服务
        /// </summary>
        /// <typeparam name="TConditionService"></typeparam>
        public static void RegConditionService<TConditionService>() where TConditionService : ConditionService, new()
        {
            // Stores a factory rather than an instance, so every CalcCondition call gets its own
            // service with an empty ErrorConditionList.
            Builder = () => new TConditionService();
        }

        /// <summary>
        /// 计算条件
        /// </summary>
        /// <param name="variableMap"></param>
        /// <param name="condition"></param>
        /// <param name="errorCondition"></param>
        /// <returns></returns>
        public static bool CalcCondition(Dictionary<string, object> variableMap, ConditionModel condition, ref List<ConditionCheck> errorCondition)
        {
            // Evaluation cannot go ahead until some service type has been registered.
            if (Builder == null)
            {
                throw new Exception();
            }

            // A new instance per call keeps VariableMap, Condition and the error list from leaking
            // between evaluations.
            var service = Builder();
            service.VariableMap = variableMap;
            service.Condition = condition;
            var res = service.CalcCodition();
            if (!res)
            {
                // errorCondition is overwritten only on failure; on success the caller's list is
                // left as passed.
                errorCondition = service.ErrorConditionList;
            }

            return res;
        }

        /// <summary>
        /// Applies callback only when both values are strings; null or any other type on either
        /// side gives false rather than an exception.
        /// </summary>
        private bool CheckObj2String(object valueleft, object valueright, Func<string, string, bool> callback)
        {
            if (valueleft == null || valueright == null)
            {
                return false;
            }

            if (valueleft is string left)
            {
                if (valueright is string right)
                {
                    return callback(left, right);
                }
            }

            return false;
        }

        /// <summary>
        /// A double or long on the left is widened to double for the numeric tests. A DateTime on
        /// the left accepts a DateTime or text on the right, and any other pairing gives false.
        /// </summary>
        private bool CheckObj2Than(object valueleft, object valueright, Func<double, double, bool> numthan, Func<DateTime, DateTime, bool> datetimethan)
        {
            double? leftDouble = null;
            if (valueleft is double dleft)
            {
                leftDouble = dleft;
            }
            if (valueleft is long lleft)
            {
                leftDouble = lleft;
            }

            // A numeric left side accepts a long, a double (a "num:" constant) or a numeric string
            // on the right.
            if (leftDouble != null && valueright is long lright)
            {
                return numthan(leftDouble.Value, lright);
            }

            if (leftDouble != null && valueright is double dright)
            {
                return numthan(leftDouble.Value, dright);
            }

            // Numeric text on the right is read with the invariant culture and may contain
            // exponents and thousands separators, so "1,500" compares as 1500.
            if (leftDouble != null && valueright is string strright && double.TryParse(strright, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var strd))
            {
                return numthan(leftDouble.Value, strd);
            }

            if (valueleft is DateTime lefttime)
            {
                if (valueright is DateTime timeright)
                {
                    return datetimethan(lefttime, timeright);
                }

                if (valueright is string strtimeright)
                {
                    DateTime timeright2;
                    // Text starting with "now" means the current time. Anything from the fifth
                    // character on is read as a TimeSpan and added, so "now+01:30:00" is 90
                    // minutes ahead; the fourth character is not read, and an offset that does not
                    // parse gives false.
                    if (strtimeright.StartsWith("now"))
                    {
                        timeright2 = DateTime.Now;
                        if (strtimeright.Length > 4)
                        {
                            if (!TimeSpan.TryParse(strtimeright.Substring(4), out var ts))
                            {
                                return false;
                            }

                            timeright2 += ts;
                        }
                    }
                    else
                    {
                        // Other text is parsed with the current culture's date format, and failure
                        // gives false.
                        if (!DateTime.TryParse(strtimeright, out timeright2))
                        {
                            return false;
                        }
                    }

                    return datetimethan(lefttime, timeright2);
                }
            }

            return false;
        }

        /// <summary>
        /// inarray chooses membership or its negation; Contains uses the element type's default
        /// equality.
        /// </summary>
        private bool CheckArray<T>(List<T> array, T value, bool inarray)
        {
            if (inarray)
            {
                return array.Contains(value);
            }

            return !array.Contains(value);
        }

        /// <summary>
        /// The runtime type of the left value picks the element type requested from GetArray:
        /// double, long or string. If GetArray returns null, or the left is any other type such as
        /// a DateTime or bool, the result is false for both InArray and NotInArray.
        /// </summary>
        private bool CheckObj2Array(object valueleft, object valueright, bool inarray)
        {
            if (valueleft is double vdl)
            {
                var array = GetArray<double>(valueright);
                if (array != null)
                {
                    return CheckArray(array, vdl, inarray);
                }
            }

            if (valueleft is long vll)
            {
                var array = GetArray<long>(valueright);
                if (array != null)
                {
                    return CheckArray(array, vll, inarray);
                }
            }

            if (valueleft is string vls)
            {
                var array = GetArray<string>(valueright);
                if (array != null)
                {
                    return CheckArray(array, vls, inarray);
                }
            }

            return false;
        }

        /// <summary>
        /// 计算值运算值的结果
        /// </summary>
        /// <param name="valueleft"></param>
        /// <param name="valueright"></param>
        /// <param name="operationCate"></param>
        /// <returns></returns>
        protected bool CalcCondition2(object valueleft, object valueright, OperationCate operationCate)
        {
            // Only FalseException is caught and turned into false; other exceptions from the
            // derived hooks or the comparisons reach the caller.
            try
            {
                switch (operationCate)
                {
                    case OperationCate.Equal:
                        // object.Equals compares type as well as value for boxed numbers, so a
                        // long 5 and the double 5.0 from a num: constant are unequal, while two
                        // nulls are equal.
                        return Equals(valueleft, valueright);

                    case OperationCate.NotEqual:
                        return !Equals(valueleft, valueright);

                    case OperationCate.StartWith:
                        return CheckObj2String(valueleft, valueright, (left, right) => left.StartsWith(right));

                    case OperationCate.EndWith:
                        return CheckObj2String(valueleft, valueright, (left, right) => left.EndsWith(right));

                    case OperationCate.Contain:
                        return CheckObj2String(valueleft, valueright, (left, right) => left.Contains(right));

                    case OperationCate.GreaterThan:
                        return CheckObj2Than(valueleft, valueright, (d1, d2) => d1 > d2, (t1, t2) => t1 > t2);

                    case OperationCate.GreaterThanOrEqual:
                        return CheckObj2Than(valueleft, valueright, (d1, d2) => d1 >= d2, (t1, t2) => t1 >= t2);

                    case OperationCate.LessThan:
                        return CheckObj2Than(valueleft, valueright, (d1, d2) => d1 < d2, (t1, t2) => t1 < t2);

                    case OperationCate.LessThanOrEqual:
                        return CheckObj2Than(valueleft, valueright, (d1, d2) => d1 <= d2, (t1, t2) => t1 <= t2);

                    case OperationCate.InArray:

                        return CheckObj2Array(valueleft, valueright, true);

                    case OperationCate.NotInArray:
                        return CheckObj2Array(valueleft, valueright, false);

                    case OperationCate.Has:
                        {
                            // The derived class decides; a null answer falls through to false.
                            var res = CalcOperaHas(valueleft, valueright);
                            if (res != null)
                            {
                                return res.Value;
                            }
                        }
                        break;
                }
            }
            catch (FalseException)
            {
            }

            return false;
        }

        /// <summary>
        /// 将秒数转换成日期时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        protected DateTime? ConvertToDateTime(long dt)
        {
            // Never returns null despite the nullable type; the seconds are added to _1970Begin.
            return _1970Begin + TimeSpan.FromSeconds(dt);
        }

        /// <summary>
        /// A leaf node, one with Check set, is evaluated directly and added to ErrorConditionList
        /// when false. An And node stops at the first false child; any other Cate acts as Or and
        /// stops at the first true child, so failures of children tried before a success stay in
        /// the list. An empty Children gives true for And and false for Or.
        /// </summary>
        private bool CalcConditionModel(ConditionModel condition)
        {
            if (condition.Check != null)
            {
                var res = CalcConditionValue(condition.Check.Left, condition.Check.Right, condition.Check.OperaCate);
                if (!res)
                {
                    ErrorConditionList.Add(condition.Check);
                }

                return res;
            }

            if (condition.Cate == ConditionCate.And)
            {
                foreach (var cond in condition.Children)
                {
                    if (!CalcConditionModel(cond))
                    {
                        return false;
                    }
                }

                return true;
            }

            foreach (var cond in condition.Children)
            {
                if (CalcConditionModel(cond))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 计算条件
        /// </summary>
        /// <returns></returns>
        public bool CalcCodition()
        {
            // A missing condition counts as satisfied.
            if (Condition == null)
            {
                return true;
            }

            return CalcConditionModel(Condition);
        }

        /// <summary>
        /// 扩展值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected object ExtendValue(ValueModel value)
        {
            // Constants are tried before variables. A ConstV without a recognised prefix falls
            // through to the variable lookup, and null is returned when nothing matches.
            if (value != null)
            {
                if (value.ConstV != null)
                {
                    var sv = value.ConstV;

                    if (sv.StartsWith("now"))
                    {
                        // Expects four numbers after "now", read as days, hours, minutes and
                        // seconds: "now+1D2H3M4S" splits into 1, 2, 3 and 4, giving now plus 1 day
                        // 2:03:04. Without a '+' the span is subtracted. With fewer than four
                        // numbers the indexing throws, and CalcCondition2 does not catch that.
                        var nums = (sv.Substring(3)).Split(new char[] { 'D', 'H', 'M', 'S', '+' }, StringSplitOptions.RemoveEmptyEntries);
                        var dt = DateTime.Now;
                        TimeSpan ts = new TimeSpan(int.Parse(nums[0]), int.Parse(nums[1]), int.Parse(nums[2]), int.Parse(nums[3]));
                        if (sv.Contains("+"))
                        {
                            dt += ts;
                        }
                        else
                        {
                            dt -= ts;
                        }

                        return dt;
                    }

                    if (sv.StartsWith("txt:"))
                    {
                        return sv.Substring(4);
                    }

                    if (sv.StartsWith("num:"))
                    {
                        // Invariant culture, so '.' is the decimal point: "num:2.5" gives 2.5. The
                        // result is always a double, so it matches a long variable in the ordering
                        // operators but not in Equal.
                        return double.Parse(sv.Substring(4), CultureInfo.InvariantCulture);
                    }

                    if (sv.StartsWith("bool:"))
                    {
                        // Only the ending is checked: any bool: text ending in "True" is true, and
                        // everything else is false.
                        if (sv.EndsWith("True"))
                        {
                            return true;
                        }

                        return false;
                    }

                    if (sv.StartsWith("time:"))
                    {
                        // Parsed with the current culture; a malformed value throws.
                        return DateTime.Parse(sv.Substring(5));
                    }

                    if (sv.StartsWith("arrn:"))
                    {
                        return GetList<double>(sv.Substring(5));
                    }

                    if (sv.StartsWith("arrt:"))
                    {
                        return GetList<string>(sv.Substring(5));
                    }
                }

                // The stored object for the key is passed to the derived GetVariableValue together
                // with the property path and type. An unknown key gives null.
                if (value.VarV != null && VariableMap.TryGetValue(value.VarV.Key, out var v))
                {
                    return GetVariableValue(v, value.VarV.Props, value.VarV.Type);
                }
            }

            return null;
        }

        /// <summary>
        /// 计算条件值的结果
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="cate"></param>
        /// <returns></returns>
        protected bool CalcConditionValue(ValueModel left, ValueModel right, OperationCate cate)
        {
            // Both sides are resolved before the operator is applied, so an exception on either
            // side ends the whole evaluation.
            var leftValue = ExtendValue(left);
            var rightValue = ExtendValue(right);
            return CalcCondition2(leftValue, rightValue, cate);
        }

        /// <summary>
        /// 意外的情况
        /// </summary>
        private class FalseException : Exception
        {
            /// <summary>
            /// CalcCondition2 catches this type alone and turns it into a false result.
            /// </summary>
            public FalseException()
            {
            }
        }
    }
}
