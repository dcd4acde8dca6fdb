// The plain numbers that item code names in place of literals (counts, code-part indexes, percent).
namespace dravolor.src.system.enums
{
    public static class RMStatics
    {
        public const int ZERO = 0;
        public const int ONE = 1;
        public const int TWO = 2;
        public const int FIVE = 5;
        public const int ONEHUNDO = 100;
    }
}
