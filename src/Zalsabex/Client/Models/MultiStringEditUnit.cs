/*
 * Single-text editor that trims input and stores blank text as null; "  Jazz " becomes "Jazz", "
 * " becomes null.
 */
namespace Zalsabex.Client.Models
{
    public class MultiStringEditUnit : MultiEditRefUnit<string>
    {
        public MultiStringEditUnit(bool allsame, string e) { Init(allsame, e); }
        public MultiStringEditUnit(bool allsame) { Init(allsame); }

        protected override string _Process(string t)
        {
            if (!string.IsNullOrWhiteSpace(t))
            {
                return t.Trim();
            }
            return null;
        }
    }
}
