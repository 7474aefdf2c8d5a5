/*
 * Converts distances between miles and game units by a fixed miles-per-unit factor, and speeds
 * between miles per hour and game units per sixtieth of a second.
 */
namespace Melradex.Racing
{
    public class Units
    {
        const float MilesPerGameUnit = 0.015782828f;

        public static float Miles2Game(float miles)
        {
            return miles / MilesPerGameUnit;
        }

        public static float Game2Miles(float game)
        {
            return game * MilesPerGameUnit;
        }

        public static float GameSpeed2MPH(float gameSpeed)
        {
            return Game2Miles(gameSpeed) * 60 * 3600;
        }

        public static float MPH2GameSpeed(float mph)
        {
            return Miles2Game(mph / 60 / 3600);
        }
    }
}
