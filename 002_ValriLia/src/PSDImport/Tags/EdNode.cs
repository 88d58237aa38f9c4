using System;
using System.Collections.Generic;
using System.Globalization;

namespace ValriLia.PSDImport.Tags
{
    /// <summary>
    /// 树形数据节点。
    /// 类型常量：TypeDict/TypeList/TypeString/TypeNumber/TypeBool/TypeNull。
    /// Dict 类型下用 Dict 字段保存键值对；List 类型下用 List 字段；其余用 Str/Num/Bool 字段。
    /// </summary>
    internal sealed class EdNode
    {
        public const int TypeDict = 0;
        public const int TypeList = 1;
        public const int TypeString = 2;
        public const int TypeNumber = 3;
        public const int TypeBool = 4;
        public const int TypeNull = 5;

        /// <summary>
        /// A node starts as TypeNull, so an unfilled node reads like a missing value.
        /// </summary>
        public int Type = TypeNull;
        public Dictionary<string, EdNode> Dict; // Type==TypeDict 时使用
        public List<EdNode> List;               // Type==TypeList 时使用
        public string Str;                          // Type==TypeString
        public double Num;                          // Type==TypeNumber
        public bool Bool;                           // Type==TypeBool

        /// <summary>
        /// This one instance is returned by every failed lookup, so callers must not write to its
        /// public fields.
        /// </summary>
        private static readonly EdNode NullNode = new EdNode { Type = TypeNull };

        /// <summary>按键访问。Type 不是 Dict 或无该键时返回 NullNode。</summary>
        public EdNode Get(string key)
        {
            if (Type == TypeDict && Dict != null)
            {
                EdNode v;
                if (!Dict.TryGetValue(key, out v)) return NullNode;
                return v;
            }
            return NullNode;
        }

        /// <summary>按下标访问。Type 不是 List 或越界时返回 NullNode。</summary>
        public EdNode Index(int i)
        {
            // The bounds check makes negative or too-large indexes yield the null node rather than
            // throwing.
            if (Type == TypeList && List != null && i >= 0 && i < List.Count)
                return List[i];
            return NullNode;
        }

        /// <summary>取为浮点数。Number 直接返回；String 尝试解析；其余返回 def。</summary>
        public double ToDouble(double def)
        {
            if (Type == TypeNumber) return Num;
            if (Type == TypeString) return ParseDouble(Str, def);
            return def;
        }

        /// <summary>取为整数（来自浮点数 Num 截断）。非 Number 返回 def。</summary>
        public int ToInt(int def)
        {
            if (Type == TypeNumber) return (int)Num;
            return def;
        }

        /// <summary>取为布尔。Bool 直接返回；非零数字返回 true；其他返回 def。</summary>
        public bool ToBool(bool def)
        {
            if (Type == TypeBool) return Bool;
            // Any nonzero value is true, so 0.5 gives true and so does NaN.
            if (Type == TypeNumber) return Num != 0;
            return def;
        }

        /// <summary>取为字符串。仅 String 类型返回 Str，其余返回 null。</summary>
        public string ToStr()
        {
            if (Type == TypeString) return Str;
            return null;
        }

        private static double ParseDouble(string s, double def)
        {
            double v;
            // Invariant culture means "1.5" parses but "1,5" fails and falls back to def.
            // Exponents are accepted, so "1e3" gives 1000. A null string also gives def.
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v))
                return v;
            return def;
        }
    }
}
