/*
 * Subclasses the hidden-lines-on-paper print view so that its completion step does nothing.
 */
namespace ZenriVo
{
    using devDept.Eyeshot;

    public class MyHiddenLinesViewPrint : HiddenLinesViewOnPaper
    {
        public MyHiddenLinesViewPrint(HiddenLinesViewSettings data) : base(data)
        {
        }

        /// <summary>
        /// The empty body runs nothing on completion and does not call the base implementation.
        /// </summary>
        protected override void WorkCompleted(Environment viewportLayout)
        {
        }
    }
}
