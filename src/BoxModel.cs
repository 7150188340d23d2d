namespace BrikWars
{
    public class BoxModel
    {
    }
}
