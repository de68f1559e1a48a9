/*
 * Expands a text template by finding tags wrapped in SignBegin and SignEnd and replacing them with
 * values from a dictionary. TextTemplateEngine keeps the template and marker settings, and each
 * Complie call builds a fresh TextTemplateRender whose Render picks the escape handler and then
 * calls the recursive RenderImpl. RenderImpl copies literal text, sends each tag by its first
 * character to the conditional, loop or replacement handler, and resumes at the offset that
 * handler returns. Block handlers render their body through RenderImpl again and pass a list of
 * enclosing dictionaries, so names prefixed with dots or '^' can reach outer or root data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GARLEZO.Renders.Services.Tasks
{
    //渲染时不会修改模板,可重复使用
    //线程不安全
    public class TextTemplateEngine
    {
        /// <summary>
        /// When null, no character escapes a begin marker; when set, an odd run of this character
        /// directly before a begin marker makes that marker literal text.
        /// </summary>
        public char? EscapeChar { get; set; } = null;
        public string Template { get; private set; }
        /// <summary>
        /// Markers may be several characters long; every offset calculation in the renderer adds
        /// their full lengths.
        /// </summary>
        public string SignBegin { get; set; } = "<";
        public string SignEnd { get; set; } = ">";
        public TextTemplateEngine(string template)
        {
            this.Template = template;
        }
        /// <summary>
        /// Each call builds a new renderer from the current marker and escape settings, so changing
        /// them affects only later calls.
        /// </summary>
        public string Complie(Dictionary<string, object> data)
        {
            TextTemplateRender render = new TextTemplateRender(SignBegin, SignEnd, Template, data, EscapeChar);
            return render.Render();
        }
    }

    #region 代码体
    /// <summary>
    /// Holds one render's settings and data; the handler table is static, so each handler receives
    /// the instance as its first argument.
    /// </summary>
    class TextTemplateRender
    {
        //定义开头
        private const char BeginSign_Foreach = '*';

        private const char BeginSign_Boolean = '?';
        private const char BeginSign_RunCode = '@';
        private const char BeginSign_Replace = '=';//:后面是格式定义

        /// <summary>
        /// After '?', this character inverts the test: the body renders when the value is false or
        /// the name is absent.
        /// </summary>
        private const char BooleanNotSign= '!';

        private const char FormatSignMiddle = ':';

        /// <summary>
        /// Each leading '.' climbs one level out through the enclosing dictionaries: '.' is the
        /// innermost parent, '..' the one above it.
        /// </summary>
        private const char LastLayerSign = '.';
        /// <summary>
        /// A '^' prefix looks the name up in the dictionary given to the renderer, however deep the
        /// nesting.
        /// </summary>
        private const char RootLayerSign = '^';

        
        //字段们
        string SignBegin,SignEnd;
        string Template;
        char? EscapeChar;
        /// <summary>
        /// Root dictionary; nested blocks pass other dictionaries as parameters, while this field
        /// stays the target of '^' lookups.
        /// </summary>
        Dictionary<string, object> Data;


        /// <summary>
        /// Returns true when the begin marker at offset is escaped; in that case it has already
        /// appended the marker to sb and moved offset past it.
        /// </summary>
        private delegate bool EscapeCharFunc(string template, ref int offset, StringBuilder sb);
        private EscapeCharFunc EscapeCharFunction;
        public TextTemplateRender(string sb,string se, string template, Dictionary<string, object> data, char? escapeChar)
        {
            SignBegin = sb;
            SignEnd = se;
            this.Template = template;
            this.Data = data;
            this.EscapeChar = escapeChar;
        }

        /// <summary>
        /// EscapeCharFunction must be set before RenderImpl runs, because RenderImpl calls it for
        /// every begin marker it finds.
        /// </summary>
        public string Render()
        {
            string text;
            //初始化处理转义字符的回调
            if (EscapeChar.HasValue)
            {
                //有设置转义字符
                EscapeCharFunction = EscapeCharHandle;
                //额外替换两个转义字符为一个
                text = RenderImpl(Template, Data, new List<Dictionary<string, object>>());
                // Collapses doubled escape characters, and it acts on the whole output, including
                // substituted values. Example: three escape characters then a marker: RenderImpl
                // drops one and keeps the marker as text, leaving two, which become one here.
                text = text.Replace($"{EscapeChar.Value}{EscapeChar.Value}", $"{EscapeChar.Value}");
            }
            else
            {
                //未设置
                EscapeCharFunction = NoEscapeCharHandle;
                text = RenderImpl(Template, Data, new List<Dictionary<string, object>>());
            }

            return text;
        }

        private bool NoEscapeCharHandle(string template, ref int offset, StringBuilder sb) { return false; }
        private bool EscapeCharHandle(string template, ref int offset, StringBuilder sb)
        {
            //这里要处理转义字符,由于转义字符也有可能被转义,所以区分两种情况讨论而不是直接看有无转义字符
            //从当前位置往前找，统计转义字符的个数是单数还是复数。
            //true时起始标记已作为文本追加
            //false时未追加

            int curIndex = offset - 1;
            // Walks back over the unbroken run of escape characters that ends just before the
            // marker; curIndex stops on the first other character or at -1.
            for (; curIndex >= 0; curIndex--)
            {
                if (template[curIndex] != EscapeChar.Value)
                {
                    break;
                }
            }

                // offset - curIndex is the run length plus one, so an even value means an odd run
                // and an escaped marker. Example: template "\<a>" with '\' as escape and offset 1:
                // curIndex ends at -1, 1 - (-1) = 2, so '<' is literal.
                if ((offset - curIndex) % 2 == 0)
                    {
                    offset = offset + SignBegin.Length;
                        //普通文本,转义
                        sb.Append(SignBegin);
                        return true;
                    }
                    else
                    {

                    // No escape characters or an even number of them: the marker opens a tag, and
                    // the pairs are collapsed later in Render.
                    return false;
                }
        }


        #region 特别的属性处理
        /// <summary>
        /// Only '?', '*' and '=' are dispatched here; any other first character falls
        /// through to plain replacement.
        /// </summary>
        private static Dictionary<char, Transfer2SignFunction> SignChar2Handler = new Dictionary<char, Transfer2SignFunction>()
            {
                {BeginSign_Boolean,TransferToSign_Boolean },
                {BeginSign_Foreach,TransferToSign_Foreach },
                {BeginSign_Replace ,TransferToSign_Replace },
            };
        /// <summary>
        /// Handlers write their output to sb and return the template offset where RenderImpl
        /// resumes scanning; the offset passed in is the index of the begin marker.
        /// </summary>
        private delegate int Transfer2SignFunction(TextTemplateRender tthis, Dictionary<string, object> data, List<Dictionary<string, object>> parentList, StringBuilder sb, string sign, string template, int offset);

        #region replace
        private static int TransferToSign_Replace(TextTemplateRender tthis, Dictionary<string, object> data, List<Dictionary<string, object>> parentList, StringBuilder sb, string sign, string template, int offset)
        {
            // Index just past the closing marker. Example: tag "<=x>" at offset 10 with
            // one-character markers gives 10 + 2 + 1 + 1 = 14.
            int last = offset + sign.Length + tthis.SignBegin.Length + tthis.SignEnd.Length;

            // The '=' prefix is optional; bare names arrive here too through the fallback in
            // RenderImpl.
            if (sign[0] == BeginSign_Replace)
            {
                sign = sign.Substring(1);
            }
            // Splits at the first ':', so the format may itself hold colons: "<=t:HH:mm>" looks up
            // t and formats it with HH:mm.
            int mid = sign.IndexOf(FormatSignMiddle);
            if (mid != -1)
            {
                //解析冒号选择模式和配置
                if (tthis.TryGetValueFromDic(data, parentList, sign.Substring(0, mid), out var d))
                {
                    StringBuilderAppendFormat(sb, d, sign.Substring(mid + 1));
                    return last;
                }
            }
            else
            {
                if (tthis.TryGetValueFromDic(data, parentList, sign, out var d))
                {
                    StringBuilderAppendFormat(sb, d, string.Empty);
                }
            }


            //没找到变量时不输出
            return last;
        }
        #endregion


        #region boolean $?xxx#
        /// <summary>
        /// Handles "&lt;?name&gt;body&lt;/name&gt;" and "&lt;?!name&gt;body&lt;/name&gt;"; the end
        /// tag carries neither '?' nor '!'.
        /// </summary>
        private static int TransferToSign_Boolean(TextTemplateRender tthis, Dictionary<string, object> data, List<Dictionary<string, object>> parentList, StringBuilder sb, string sign, string template, int offset)
        {
            //$?! !
            if (sign.Length > 1 && sign[1] == BooleanNotSign)
            {
                //期待是false

                SignContent signContent = tthis.GetSignContent(sign, template, offset, 2);

                if (tthis.TryGetValueFromDic(data, parentList, signContent.Sign, out var o))
                {
                    // In the negated form, a present value that is not a bool renders nothing.
                    if (o is bool b)
                    {
                        if (b == false)
                        {
                            //期待为false,返回ture
                            sb.Append(tthis.RenderImpl(signContent.Content, data, parentList));
                        }
                    }
                }
                else
                {
                    //undefined
                    sb.Append(tthis.RenderImpl(signContent.Content, data, parentList));
                }

                return signContent.Last;
            }
            else
            {
                //$ ? $
                SignContent signContent = tthis.GetSignContent(sign, template, offset);

                if (tthis.TryGetValueFromDic(data, parentList, signContent.Sign, out var o))
                {
                    // Any present value that is not a bool counts as true, null included; only
                    // false or an absent name suppresses the body.
                    if (!(o is bool b) || b)
                    {
                        sb.Append(tthis.RenderImpl(signContent.Content, data, parentList));
                    }
                }
                else
                {
                    //undefined
                }
                return signContent.Last;
            }
        }
        #endregion
        #region foreach

        /// <summary>
        /// Handles "&lt;*name&gt;body&lt;/name&gt;", rendering the body once for each element with
        /// that element as the current data.
        /// </summary>
        private static int TransferToSign_Foreach(TextTemplateRender tthis, Dictionary<string, object> data, List<Dictionary<string, object>> parentList, StringBuilder sb, string sign, string template, int offset)
        {
            SignContent signContent = tthis.GetSignContent(sign, template, offset);
            if (tthis.TryGetValueFromDic(data, parentList, signContent.Sign, out var o))
            {
                // A string also passes this test, but its characters are not dictionaries and are
                // skipped below.
                if (o is System.Collections.IEnumerable array)
                {
                    // Copies the parent chain and appends the current dictionary, so inside the
                    // body '.' refers to the dictionary that held the list, and the caller's list
                    // is left unchanged.
                    var newparentList = new List<Dictionary<string, object>>(parentList) { data };
                    foreach (var member in array)
                    {
                        // Elements of any other type are skipped; an empty list, or one with no
                        // dictionaries, writes nothing.
                        if (member is Dictionary<string, object> memberData)
                        {
                            //绑定段落属性到data
                            sb.Append(tthis.RenderImpl(signContent.Content, memberData, newparentList));
                        }
                    }
                }
            }


            // Last points at the end tag itself, as it does for the conditional handler.
            // RenderImpl then reads "</name>" as an ordinary tag: '/' matches no handler, so it is
            // looked up as the name "/name" and writes nothing unless the data holds that key.
            return signContent.Last;
        }

        #endregion 

        #endregion


        /// <summary>
        /// Resolves a name against the current dictionary, an ancestor or the root, and strips the
        /// prefixes before the lookup; the result only tells whether the key exists.
        /// </summary>
        private bool TryGetValueFromDic(Dictionary<string, object> data, List<Dictionary<string, object>> parentList, string sign, out object value)
        {
            if(sign[0] == LastLayerSign)
            {
                //统计点号个数
                for(int i = 1; i < sign.Length; i++)
                {
                    if (sign[i] != LastLayerSign)
                    {
                        // i is the number of leading dots. Example: with parentList [root, outer]
                        // and "..x", i is 2 and index is 0, so x is read from root.
                        int index = parentList.Count - i;
                        if (index < 0 || index >= parentList.Count)
                        {
                            // More dots than enclosing levels throws and ends the whole render
                            // instead of reporting a missing name.
                            throw new Exception($"layer over {index} from `{sign}`");
                        }

                        data = parentList[index];
                        sign = sign.Substring(i);
                        break;
                    }
                }
            }
            // Checked after the dots, so a '^' after a dot prefix still switches to the root.
            if(sign[0] == RootLayerSign)
            {
                data = Data;
                sign = sign.Substring(1);
            }

            return data.TryGetValue(sign, out value);
    }

        /// <summary>
        /// Without a format the value is appended as is; with one it goes through a composite
        /// format item in the current culture, so 7 with "D3" becomes "007".
        /// </summary>
        private static void StringBuilderAppendFormat(StringBuilder sb, object cd, string format)
        {
          
            
            if (string.IsNullOrEmpty(format))
            {
                sb.Append(cd);
            }
            else
            {
                sb.AppendFormat($"{{0:{format}}}", cd);
            }
        }

        /// <summary>
        /// The end tag is "&lt;/name&gt;" built from the begin and end markers. Last is the index
        /// of that end tag, and is the template length when none is found; the body then runs to
        /// the end of the template.
        /// </summary>
        private SignContent GetSignContent(string sign, string content, int last, int subindex = 1)
        {
            // Moves from the begin marker to just past the opening tag, where the body starts.
            last = last + sign.Length + SignBegin.Length + SignEnd.Length;
            var cd = sign.Substring(subindex);
            string val;

            var endTag = $"{SignBegin}/{cd}{SignEnd}";
            // The first matching end tag is taken, so a block nested inside another block of the
            // same name ends at the inner end tag.
            var inner = content.IndexOf(endTag, last);
            if (inner == -1)
            {
                val = content.Substring(last);
            }
            else
            {
                val = content.Substring(last, inner - last);
            }

            return new SignContent()
            {
                Sign = cd,
                Content = val,
                Last = inner == -1 ? content.Length : inner
            };
        }


        /// <summary>
        /// Each call builds its own StringBuilder; offset is the first template index not yet
        /// copied or consumed.
        /// </summary>
        private string RenderImpl(string template, Dictionary<string, object> data, List<Dictionary<string, object>> parentList)
        {
            

            StringBuilder sb = new StringBuilder();

        int offset = 0;
            while (true)
            {
                int index = template.IndexOf(SignBegin, offset);   //index是绑定字符串中起始标记的位置
                if (index == -1)
                {

                    sb.Append(template.Substring(offset));
                    break;
                }

                int signIndex = index;
                // Records where the text before the marker belongs, because the escape handler
                // appends the literal marker before that text is copied.
                int bufferLength = sb.Length;
                if (EscapeCharFunction(template, ref index, sb))
                {
                    // Inserts the text before the marker, minus the one escape character that
                    // escaped it; Math.Max turns a negative length into zero.
                    sb.Insert(bufferLength, template.Substring(offset, Math.Max(0, signIndex - offset - 1)));
                    offset = index;
                    continue;
                }
                else
                {
                // The marker was not escaped: copy the literal text before it, then parse the tag.
                sb.Append(template.Substring(offset, index - offset));

                //开始绑定标记下一个字符 指定表达方式
                int e = template.IndexOf(SignEnd, index + SignBegin.Length);

                // A begin marker with no end marker after it throws.
                if (e == -1)
                {
                    throw new Exception();
                }


                // The tag text runs up to the first end marker, so neither names nor formats can
                // contain SignEnd.
                string sign = template.Substring(index + SignBegin.Length, e - index - SignBegin.Length);
                

                if (sign == string.Empty)
                {
                    throw new Exception();
                }
                bool finish = false;
                // Tags whose first character is not a handler key, end tags such as "</x>"
                // included, fall through to plain replacement.
                foreach(var kp in SignChar2Handler)
                {
                    if (sign[0] == kp.Key)
                    {
                        offset = kp.Value(this, data, parentList, sb, sign, template, index);
                        finish = true;
                        break;
                    }
                }
                if (!finish)
                {
                    offset = TransferToSign_Replace(this, data, parentList, sb, sign, template, index);
                }

                


            }
            }
            return sb.ToString();

        }

        /// <summary>
        /// Result of GetSignContent: the name without its prefix, the raw body text and the index
        /// of the end tag.
        /// </summary>
        class SignContent
        {
            public string Sign { get; set; }
            public string Content { get; set; }
            public int Last { get; set; }

        }

      

    }
    #endregion
}
