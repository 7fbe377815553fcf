/*
 * Parses text with LitJson and reads values out of the parsed tree by key or index. Each read goes
 * through Convert, which changes the node into the requested type. Reading a nested object or
 * array as DecodeJson gives a new wrapper around that same subtree, so deeper levels are read the
 * same way. Only DecodeJson, string, int, float and bool are handled; any other type argument,
 * such as long or double, always gives its default.
 */
using System;
using System.Globalization;
using LitJson;

/// <summary>
/// 应用的JSON读取器 (LitJson)。begin 失败返回 null；缺少的键/索引返回默认值。
/// 服务器有时把数字当字符串、字符串当数字发送：get&lt;string&gt; 给出数字的文本，get&lt;int&gt;/get&lt;float&gt; 解析数字字符串。
/// </summary>
public class DecodeJson
{
    private JsonData m_data;

    private DecodeJson(JsonData __data)
    {
        m_data = __data;
    }

    public static DecodeJson begin(string __text)
    {
        if (string.IsNullOrEmpty(__text)) { return null; }
        try
        {
            JsonData data = JsonMapper.ToObject(__text);
            // Scalar roots such as 5 or "x" are rejected, so every instance wraps an object or an
            // array; a parse exception also ends in null.
            if (data != null && (data.IsObject || data.IsArray)) { return new DecodeJson(data); }
        }
        catch (Exception) { }
        return null;
    }

    public T get<T>(string __key)
    {
        // Reading by key from an array wrapper, or by index from an object wrapper, gives the
        // default instead of throwing.
        if (!m_data.IsObject || !m_data.ContainsKey(__key)) { return default(T); }
        return Convert<T>(m_data[__key]);
    }

    public T get<T>(int __index)
    {
        if (!m_data.IsArray || __index < 0 || __index >= m_data.Count) { return default(T); }
        return Convert<T>(m_data[__index]);
    }

    public int getCount()
    {
        return m_data.IsArray || m_data.IsObject ? m_data.Count : 0;
    }

    private static T Convert<T>(JsonData __value)
    {
        if (__value == null) { return default(T); }
        object res = null;
        Type type = typeof(T);
        // Types not matched below leave res null, so for example get<long> always returns 0.
        if (type == typeof(DecodeJson))
        {
            if (__value.IsObject || __value.IsArray) { res = new DecodeJson(__value); }
        }
        else if (type == typeof(string))
        {
            // Numbers and booleans become invariant text through Text: 12 gives "12" and 1.5 gives
            // "1.5". Objects and arrays give their JSON text.
            res = __value.IsString ? (string)__value : Text(__value);
        }
        else if (type == typeof(int))
        {
            int val = 0;
            // Casts truncate toward zero, so 2.9 gives 2. A long outside int range wraps in the
            // default unchecked context. A string such as "12.5" fails the integer parse, and
            // TryParse then leaves val at 0.
            if (__value.IsInt) { val = (int)__value; }
            else if (__value.IsLong) { val = (int)(long)__value; }
            else if (__value.IsDouble) { val = (int)(double)__value; }
            else if (__value.IsString) { int.TryParse((string)__value, NumberStyles.Integer, CultureInfo.InvariantCulture, out val); }
            res = val;
        }
        else if (type == typeof(float))
        {
            float val = 0;
            if (__value.IsInt) { val = (int)__value; }
            else if (__value.IsLong) { val = (long)__value; }
            else if (__value.IsDouble) { val = (float)(double)__value; }
            else if (__value.IsString) { float.TryParse((string)__value, NumberStyles.Float, CultureInfo.InvariantCulture, out val); }
            res = val;
        }
        else if (type == typeof(bool))
        {
            // Only a JSON boolean or the exact strings "true" and "1" count as true. A JSON number
            // 1 gives false.
            res = __value.IsBoolean ? (bool)__value : (__value.IsString && ((string)__value == "true" || (string)__value == "1"));
        }
        return res == null ? default(T) : (T)res;
    }

    private static string Text(JsonData __value)
    {
        if (__value.IsInt) { return ((int)__value).ToString(CultureInfo.InvariantCulture); }
        if (__value.IsLong) { return ((long)__value).ToString(CultureInfo.InvariantCulture); }
        if (__value.IsDouble) { return ((double)__value).ToString(CultureInfo.InvariantCulture); }
        if (__value.IsBoolean) { return (bool)__value ? "true" : "false"; }
        return __value.ToJson();
    }
}
