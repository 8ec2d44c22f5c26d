/*
 * Checks PlateTransliteration: converting plate letters between Latin and Cyrillic in upper- and
 * lower-case forms, and telling whether a character or a whole plate is acceptable.
 */
using PrideTo.IPRecord.Main.Helpers;
using Xunit;

namespace Tests;

public class PlateTransliterationTests
{
    [Fact]
    public void ConvertsBetweenLatinAndCyrillic()
    {
        Assert.Equal("А123ВС77", PlateTransliteration.Lat2Rus("A123BC77"));
        Assert.Equal("A123BC77", PlateTransliteration.Rus2Lat("А123ВС77"));
        Assert.Equal("а123вс", PlateTransliteration.Lat2RusLower("a123bc"));
        // Rus2LatLower also turns upper-case Cyrillic into lower-case Latin: ВС becomes bc.
        Assert.Equal("a123bc", PlateTransliteration.Rus2LatLower("а123ВС"));
        // Only the cased table of each direction applies; other letters pass through.
        Assert.Equal("Аa1Z", PlateTransliteration.Lat2Rus("Aa1Z"));
        Assert.Equal("Aа", PlateTransliteration.Rus2Lat("Аа"));
        Assert.Equal("Бz", PlateTransliteration.Rus2LatLower("Бz"));
    }

    [Theory]
    [InlineData('7', true)]
    [InlineData('X', true)]
    [InlineData('Х', true)]
    [InlineData('у', true)]
    [InlineData('F', true)]
    [InlineData('Б', false)]
    public void AcceptsDigitsAndPlateLetters(char c, bool ok)
    {
        Assert.Equal(ok, PlateTransliteration.IsCorrectChar(c));
    }

    [Theory]
    [InlineData("A123BC77", true)]
    [InlineData("+Б!", true)]
    [InlineData("A 123", false)]
    [InlineData(null, false)]
    public void ChecksWholePlates(string plate, bool ok)
    {
        Assert.Equal(ok, PlateTransliteration.IsCorrectPlate(plate));
    }
}
