using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
    /// <summary>
    /// The regions embedded in the content of one region. The content refers to each of them by
    /// a field holding its id, which Add gives back.
    /// </summary>
    public class ChildrenRegionsList : RegionsList
    {
        private static readonly Regex refPattern = new Regex(@"^\\\[REGION\[([a-zA-Z0-9_]+)\]\]\\$", RegexOptions.Compiled);

        private readonly RegionBase owner;

        public ChildrenRegionsList(RegionBase owner)
            : base(ContentPlacement.Embedded)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A copy for another owner: every region is cloned and keeps its id, so the owner's
        /// content still refers to the right copies.
        /// </summary>
        public ChildrenRegionsList(ChildrenRegionsList source, RegionBase owner)
            : this(owner)
        {
            foreach (RegionBase region in source)
                Push(region.Clone());
        }

        public bool IsEmpty
        {
            get { return Objects.Count == 0; }
        }

        public new List<RegionBase>.Enumerator GetEnumerator()
        {
            return Objects.GetEnumerator();
        }

        /// <summary>
        /// Adds a region that keeps its id, as read from a document or brought back by undo.
        /// </summary>
        public override void Push(RegionBase obj)
        {
            obj.IsChildRegion = true;
            owner.AttachChild(obj);
            base.Push(obj);
        }

        public void AddRange(IEnumerable<RegionBase> regions)
        {
            foreach (RegionBase region in regions)
                Push(region);
        }

        /// <summary>
        /// Adds a new region under an id not used in the list yet and returns the field that
        /// refers to it, for example \[REGION[3]]\.
        /// </summary>
        public string Add(RegionBase region)
        {
            if (string.IsNullOrEmpty(region.Id) || Find(region.Id) != null)
            {
                int id = Objects.Count;
                while (Find(id.ToString()) != null)
                    id++;
                region.Id = id.ToString();
            }
            Push(region);
            return string.Format("\\[REGION[{0}]]\\", region.Id);
        }

        /// <summary>
        /// Gives the size and middle line of the region a field refers to; false when the text is
        /// no such field or the region is not in the list.
        /// </summary>
        public bool TryResolveRef(string text, ref Size size, ref float middleLine)
        {
            RegionBase region = FindByRef(text);
            if (region == null)
                return false;
            size = region.Size;
            middleLine = region.GetMiddleLine();
            return true;
        }

        /// <summary>
        /// Places the region a field refers to where the content laid the field out, and gives it
        /// the font size and colours defined there.
        /// </summary>
        public void ReviseByRef(string text, PointF location, float? fontSize, Color? color, Color? backColor)
        {
            RegionBase region = FindByRef(text);
            if (region == null)
                return;
            region.ChangeLocation(new Point((int)location.X, (int)location.Y), false);
            if (fontSize != null && region.FontHeight != fontSize.Value)
                region.FontHeight = fontSize.Value;
            if (color != null && region.TextColor != color.Value)
                region.TextColor = color.Value;
            if (backColor != null && region.BackColor != backColor.Value)
                region.BackColor = backColor.Value;
        }

        /// <summary>
        /// The definitions made in the worksheet before the owner, for checking the names typed
        /// into it.
        /// </summary>
        public Store GetCurrentStore()
        {
            RegionBase region = owner;
            while (region.Parent == null && region.Container != null)
                region = region.Container;
            Worksheet worksheet = region.Parent;
            if (worksheet == null)
                return new Store(new EvaluationContext(owner.SessionProfile));

            RegionsEnumerator enumerator = worksheet.RegionsManager.GetEnumerator();
            enumerator.FilterNonEvaluable = true;
            enumerator.AbsoluteDefinitions = worksheet.AbsoluteDefinitions;
            while (enumerator.MoveNext())
                if (enumerator.Current == region)
                    break;
            return enumerator.CreateStore(worksheet.GetEvaluationContext());
        }

        private RegionBase FindByRef(string text)
        {
            Match match = refPattern.Match(text);
            return match.Success ? Find(match.Groups[1].Value) : null;
        }

        private RegionBase Find(string id)
        {
            foreach (RegionBase region in Objects)
                if (region.Id == id)
                    return region;
            return null;
        }
    }
}
