/*
 * Pins how DecodeJson reads values. get<T> converts between JSON strings and numbers in either
 * direction, and gives the type's default for absent keys, out-of-range indexes, nulls,
 * wrong-shaped values and unparsable text. begin returns null unless the whole text is a JSON
 * object or array.
 */
using Xunit;

public class DecodeJsonTests
{
    [Fact]
    public void NumbersAndStringsReadEitherWay()
    {
        DecodeJson d = DecodeJson.begin("{\"count\":\"30\",\"cost\":\"0.35\",\"money\":0.3,\"id\":7,\"big\":12345678901,\"ok\":true}");
        Assert.Equal(30, d.get<int>("count"));
        Assert.Equal(0.35f, d.get<float>("cost"));
        // A number read as a string keeps its short written form: 0.3 comes back as "0.3", and
        // 12345678901, past int range, keeps every digit.
        Assert.Equal("0.3", d.get<string>("money"));
        Assert.Equal("7", d.get<string>("id"));
        Assert.Equal("12345678901", d.get<string>("big"));
        Assert.Equal(7f, d.get<float>("id"));
        Assert.True(d.get<bool>("ok"));
    }

    [Fact]
    public void MissingKeysAndIndexesGiveDefaults()
    {
        DecodeJson d = DecodeJson.begin("{\"list\":[{\"a\":\"x\"},\"y\"],\"none\":null,\"text\":\"abc\"}");
        Assert.Null(d.get<string>("nothing"));
        Assert.Equal(0, d.get<int>("nothing"));
        Assert.False(d.get<bool>("nothing"));
        Assert.Null(d.get<DecodeJson>("nothing"));
        Assert.Null(d.get<string>("none"));
        // "abc" cannot become an int, so it reads as 0 instead of throwing.
        Assert.Equal(0, d.get<int>("text"));
        DecodeJson list = d.get<DecodeJson>("list");
        Assert.Equal(2, list.getCount());
        Assert.Equal("x", list.get<DecodeJson>(0).get<string>("a"));
        // Element 1 is the plain string "y", not an object, so reading it as DecodeJson gives
        // null.
        Assert.Null(list.get<DecodeJson>(1));
        Assert.Null(list.get<string>(5));
        Assert.Null(list.get<string>(-1));
        Assert.Null(list.get<string>("a"));
    }

    [Fact]
    public void TextThatIsNoObjectOrArrayGivesNull()
    {
        Assert.Null(DecodeJson.begin(""));
        Assert.Null(DecodeJson.begin(null));
        Assert.Null(DecodeJson.begin("30"));
        Assert.Null(DecodeJson.begin("\"text\""));
        Assert.Null(DecodeJson.begin("<html>404</html>"));
        Assert.Null(DecodeJson.begin("{\"a\":"));
        Assert.Equal(0, DecodeJson.begin("[]").getCount());
    }
}
