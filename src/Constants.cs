/// <summary>
/// Fuel cap and fuel cooldown in seconds, plus offer timing values.
/// </summary>
public class Constants
{
    public const int MAX_FUEL = 4;
    public const int FUEL_COOLDOWN_SEC = 600;
    public const int OFFER_COOLDOWN = 3 * 24 * 3600;
    public const int OFFER_DURATION = 1 * 24 * 3600;
}
