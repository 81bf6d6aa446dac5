/*
 * Uses each key unchanged as its reading; the base class then converts it to katakana.
 */
namespace O2Lib
{
    public class KanziToYomiKanaOnly : KanziToYomiBase
    {
        protected override string[] ToYomiImpl(string[] inputs)
        {
            return inputs;
        }
    }
}
