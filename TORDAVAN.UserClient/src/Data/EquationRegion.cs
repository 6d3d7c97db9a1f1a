/*
 * Builds a closed outline from a fixed table of points, trims it with a list of persisted
 * equations, and answers whether an (x, y) point lies inside the result. Update does the work: it
 * clears the shared Polyline, joins consecutive table points with straight edges, refreshes the
 * bounds, then passes one cut line to the polyline for each non-null equation. The polyline lives
 * in m_region and is created lazily by the Region property. _InitPhase2 builds the region straight
 * away only in a server application; elsewhere _Inside builds it on its first call while m_region
 * is still null. Line colour, width, type, fill colour and the equation container are persistent
 * properties, each created on first access from its own fixed field ID.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using TORDAVAN.UserClient.Datatypes;

using VELNENEX.Core;

using Tools.General.Geometry;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Holds the geometric region and its drawing settings. It derives from VELNENEX.Core.Object,
    /// which supplies _CreateProperty, _Application and the two-phase initialisation this class
    /// hooks into. The region is not stored with the other properties: it is always recomputed from
    /// the point table and the current equations.
    /// </summary>
    public class EquationRegion : VELNENEX.Core.Object
    {
        /// <summary>
        /// Stays null until the Region getter first runs. _Inside tests this field directly, not
        /// the property, to decide whether to call Update. So if ToPoints or any other Region
        /// access happens first, _Inside finds a non-null polyline and tests against whatever it
        /// holds, skipping the rebuild. Callers that need the built region should call Update
        /// before ToPoints.
        /// </summary>
        private Polyline m_region;

        /// <summary>
        /// Every internal use of the polyline goes through this getter, so it never returns null.
        /// The first access creates an empty Polyline, and later accesses return that same
        /// instance. Update therefore refills one object in place and never swaps it for a new one.
        /// </summary>
        private Polyline Region
        {
            get
            {
                // Casting to object makes this a plain reference comparison, which ignores any ==
                // operator that Polyline may define. The same pattern appears in _Inside and in
                // every lazy property getter below.
                if ((object)m_region == null)
                {
                    m_region = new Polyline();
                }
                return m_region;
            }
        }
        /// <summary>
        /// Only forwards the parent to the base constructor. No geometry is built here, so m_region
        /// stays null until Update, _Inside or the Region property first runs.
        /// </summary>
        public EquationRegion(IComplexProperty parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Runs the base second-phase initialisation first, then may add the region build. On a
        /// server application the region is computed now, from the equations present at this point.
        /// Elsewhere the build waits for the first _Inside call.
        /// </summary>
        public override void _InitPhase2()
        {
            base._InitPhase2();

            // The null test on _Application comes first so that _IsServerApplication is never read
            // through a null reference. With no application attached, Update is simply not called
            // here.
            if (_Application != null && _Application._IsServerApplication)
            {
                Update();
            }
        }

        /// <summary>
        /// Rebuilds the region from scratch, so it can be called any number of times: Clear
        /// discards the edges and cuts from any earlier run before the outline is laid down again.
        /// Nothing in this class calls Update when the Equations container or its items change.
        /// Code that edits equations must call it again to refresh what _Inside and ToPoints
        /// report.
        /// </summary>
        public void Update()
        {
            // Clearing before anything is added stops edges from earlier runs from piling up in
            // the shared polyline. Without it, a second Update would add a second outline and
            // repeat every earlier cut.
            Region.Clear();

            // The static method builds a new array on each call, so this method gets its own copy.
            // Changing corners here cannot affect later calls.
            PointF[] corners = CCIE31diagramCurve();

            // lastPoint is the index of the final table entry. With an empty table it is -1, and
            // with one entry it is 0, so in both cases the loop below never runs and the region
            // gets no edges before the cuts.
            int ppos, pnext, lastPoint = corners.Length - 1;

            // Adds exactly lastPoint edges. The entry at index lastPoint is never read, because
            // the final edge wraps back to index 0 instead.
            for (ppos = 0; ppos < lastPoint; ppos++)
            {
                pnext = ppos + 1;
                // Closes the outline by wrapping the last edge to the first point. Example with
                // four entries P0, P1, P2, P0: lastPoint = 3. ppos 0 gives P0–P1, ppos 1 gives
                // P1–P2, and ppos 2 gives pnext 3, reset to 0, so P2–P0. That is three edges
                // forming a closed triangle. Because the table's final entry equals its first, the
                // result matches a walk through every entry.
                if (pnext == lastPoint)
                    pnext = 0;

                // Edges are added in table order, each starting where the previous one ended, so
                // the polyline traces the outline as one continuous closed path. Where two
                // neighbouring entries are identical, the edge starts and ends at the same point.
                Region.Add(new StraightLineF(corners[ppos], corners[pnext]));
            }

            // Called once, after all outline edges are in place and before any equation cut. The
            // bounds therefore describe the full, uncut outline at the moment the cuts begin.
            Region.UpdateBounds();

            // Declared outside the loop and reassigned on each pass. It is only used inside the
            // null-checked block.
            Equation equation;
            // Reads the equation container through the lazy property, so the container is created
            // here if nothing touched it earlier. Cuts are applied in the order the container
            // yields its items.
            foreach (var item in _prop_Equations._Value)
            {
                // Each container item wraps an Equation in its Value. That value may be null,
                // which is why it is tested before use.
                equation = item.Value;
                // Null entries are skipped without comment, so a container that holds only nulls,
                // or is empty, leaves the uncut outline as the final region.
                if (equation != null)
                {
                    // Starts from coordX, so any leftComponent other than componentY or componentZ
                    // is treated as X. For example, an equation whose left side is componentY
                    // leaves this branch with coordY, while one with any other unmatched component
                    // keeps coordX.
                    StraightLineF.xyzcoordtype xyzcoordtype = StraightLineF.xyzcoordtype.coordX;
                    // Checks for the Y component first and only then for Z. The two branches
                    // cannot both apply, so at most one reassignment happens per equation.
                    if (equation.leftComponent == ColorComponents.componentY)
                    {
                        xyzcoordtype = StraightLineF.xyzcoordtype.coordY;

                    }
                    else if (equation.leftComponent == ColorComponents.componentZ)
                    {
                        // The last mapping case. No further branch follows, so the X default is
                        // what every remaining component gets.
                        xyzcoordtype = StraightLineF.xyzcoordtype.coordZ;
                    }

                    // Only two relations are produced. eqtLessOrEqual maps to atMostEqual, and
                    // every other EquationType maps to atLeastEqual, including any types added to
                    // that enum later.
                    StraightLineF.relationaltype relationaltype;
                    // For example, an equation of type eqtLessOrEqual produces atMostEqual, while
                    // one of any other type produces atLeastEqual.
                    if (equation.EquationType == EquationType.eqtLessOrEqual)
                        relationaltype = StraightLineF.relationaltype.atMostEqual;
                    else
                        relationaltype = StraightLineF.relationaltype.atLeastEqual;

                    // Passes A and B through unchanged, together with the chosen axis and
                    // relation, to build one cut line per equation. Each cut acts on the same
                    // Region object, after the cuts of any earlier equations, so the container
                    // order decides the order in which cuts meet the polyline.
                    Region.Cut(new StraightLineF(xyzcoordtype, relationaltype, equation.A, equation.B));
                }
            }



        }

        /// <summary>
        /// Point test used by callers. It builds the region on first use when neither _InitPhase2
        /// nor Update has run yet, then hands the coordinates to the polyline's own _Inside.
        /// </summary>
        public bool _Inside(float x, float y)
        {
            // Checks the field rather than the Region property, so that this test does not itself
            // create an empty polyline and hide the fact that Update has not run.
            if ((object)m_region == null)
            {
                // Update reads the Equations container at this moment. A region built here
                // therefore reflects the equations present at the first query, not at
                // initialisation.
                Update();
            }

            // Update always goes through the Region getter, which assigns m_region. So once the
            // block above has run, this branch is the one taken.
            if ((object)m_region != null)
            {
                // The inside/outside decision belongs entirely to the polyline. This class adds
                // only the lazy build in front of it.
                return m_region._Inside(x, y);
            }

            return false;
        }

        /// <summary>
        /// Returns the points of the current polyline. Unlike _Inside it never calls Update, and
        /// going through Region creates an empty polyline if none exists. Calling this before any
        /// build returns whatever that fresh polyline gives back, and it also makes a later _Inside
        /// skip its lazy build.
        /// </summary>
        public PointF[] ToPoints()
        {
            // The conversion is done by the polyline itself. The result reflects every edge added
            // and every cut applied by the last Update.
            return Region._ToPoints();
        }
        #region coordinates 1931 diagram

        /// <summary>
        /// Static table of outline points read by Update. A new array is built on each call. Its
        /// first and last entries hold the same coordinate pair, so the table itself ends where it
        /// begins, and the wrap in Update closes the outline the same way.
        /// </summary>
        public static PointF[] CCIE31diagramCurve()
        {
            // Entries are listed in the order Update joins them. Each neighbouring pair becomes
            // one edge, so moving, inserting or deleting an entry changes the outline shape
            // directly. Neighbouring duplicates near the end produce edges whose start and end
            // coincide.
            PointF[] points = new PointF[]
            {
                new PointF(0.17556f,0.005294f),
                new PointF(0.175483f,0.005286f),
                new PointF(0.1754f,0.005279f),
                new PointF(0.175317f,0.005271f),
                new PointF(0.175237f,0.005263f),
                new PointF(0.175161f,0.005256f),
                new PointF(0.175088f,0.005247f),
                new PointF(0.175015f,0.005236f),
                new PointF(0.174945f,0.005226f),
                new PointF(0.17488f,0.005221f),
                new PointF(0.174821f,0.005221f),
                new PointF(0.17477f,0.005229f),
                new PointF(0.174722f,0.005238f),
                new PointF(0.174665f,0.005236f),
                new PointF(0.174595f,0.005218f),
                new PointF(0.17451f,0.005182f),
                new PointF(0.174409f,0.005127f),
                new PointF(0.174308f,0.005068f),
                new PointF(0.174222f,0.005017f),
                new PointF(0.174156f,0.004981f),
                new PointF(0.174112f,0.004964f),
                new PointF(0.174088f,0.004964f),
                new PointF(0.174073f,0.004973f),
                new PointF(0.174057f,0.004982f),
                new PointF(0.174036f,0.004986f),
                new PointF(0.174008f,0.004981f),
                new PointF(0.173972f,0.004964f),
                new PointF(0.173932f,0.004943f),
                new PointF(0.173889f,0.004926f),
                new PointF(0.173845f,0.004916f),
                new PointF(0.173801f,0.004915f),
                new PointF(0.173754f,0.004925f),
                new PointF(0.173705f,0.004937f),
                new PointF(0.173655f,0.004944f),
                new PointF(0.173606f,0.00494f),
                new PointF(0.17356f,0.004923f),
                new PointF(0.173514f,0.004895f),
                new PointF(0.173468f,0.004865f),
                new PointF(0.173424f,0.004836f),
                new PointF(0.17338f,0.004813f),
                new PointF(0.173337f,0.004797f),
                new PointF(0.173291f,0.004786f),
                new PointF(0.173238f,0.004779f),
                new PointF(0.173174f,0.004775f),
                new PointF(0.173101f,0.004774f),
                new PointF(0.173021f,0.004775f),
                new PointF(0.172934f,0.004781f),
                new PointF(0.172843f,0.004791f),
                new PointF(0.172751f,0.004799f),
                new PointF(0.172662f,0.004802f),
                new PointF(0.172577f,0.004799f),
                new PointF(0.172489f,0.004795f),
                new PointF(0.172396f,0.004796f),
                new PointF(0.172296f,0.004803f),
                new PointF(0.172192f,0.004815f),
                new PointF(0.172087f,0.004833f),
                new PointF(0.171982f,0.004855f),
                new PointF(0.171871f,0.004889f),
                new PointF(0.171741f,0.004939f),
                new PointF(0.171587f,0.00501f),
                new PointF(0.171407f,0.005102f),
                new PointF(0.171206f,0.005211f),
                new PointF(0.170993f,0.005334f),
                new PointF(0.170771f,0.00547f),
                new PointF(0.170541f,0.005621f),
                new PointF(0.170301f,0.005789f),
                new PointF(0.17005f,0.005974f),
                new PointF(0.169786f,0.006177f),
                new PointF(0.169505f,0.006398f),
                new PointF(0.169203f,0.006639f),
                new PointF(0.168878f,0.0069f),
                new PointF(0.168525f,0.007184f),
                new PointF(0.168146f,0.007491f),
                new PointF(0.167746f,0.007821f),
                new PointF(0.167328f,0.008175f),
                new PointF(0.166895f,0.008556f),
                new PointF(0.166446f,0.008964f),
                new PointF(0.165977f,0.009402f),
                new PointF(0.165483f,0.009865f),
                new PointF(0.164963f,0.010351f),
                new PointF(0.164412f,0.010858f),
                new PointF(0.163828f,0.011385f),
                new PointF(0.16321f,0.011937f),
                new PointF(0.162552f,0.01252f),
                new PointF(0.161851f,0.013137f),
                new PointF(0.161105f,0.013793f),
                new PointF(0.16031f,0.014491f),
                new PointF(0.159466f,0.015232f),
                new PointF(0.158573f,0.016015f),
                new PointF(0.157631f,0.01684f),
                new PointF(0.156641f,0.017705f),
                new PointF(0.155605f,0.018609f),
                new PointF(0.154525f,0.019556f),
                new PointF(0.153397f,0.020554f),
                new PointF(0.152219f,0.021612f),
                new PointF(0.150985f,0.02274f),
                new PointF(0.149691f,0.02395f),
                new PointF(0.148337f,0.025247f),
                new PointF(0.146928f,0.026635f),
                new PointF(0.145468f,0.028118f),
                new PointF(0.14396f,0.029703f),
                new PointF(0.142405f,0.031394f),
                new PointF(0.140796f,0.033213f),
                new PointF(0.139121f,0.035201f),
                new PointF(0.137364f,0.037403f),
                new PointF(0.135503f,0.039879f),
                new PointF(0.133509f,0.042692f),
                new PointF(0.131371f,0.045876f),
                new PointF(0.129086f,0.04945f),
                new PointF(0.126662f,0.053426f),
                new PointF(0.124118f,0.057803f),
                new PointF(0.121469f,0.062588f),
                new PointF(0.118701f,0.06783f),
                new PointF(0.115807f,0.073581f),
                new PointF(0.112776f,0.079896f),
                new PointF(0.109594f,0.086843f),
                new PointF(0.106261f,0.094486f),
                new PointF(0.102776f,0.102864f),
                new PointF(0.099128f,0.112007f),
                new PointF(0.095304f,0.121945f),
                new PointF(0.091294f,0.132702f),
                new PointF(0.087082f,0.144317f),
                new PointF(0.08268f,0.156866f),
                new PointF(0.078116f,0.17042f),
                new PointF(0.073437f,0.185032f),
                new PointF(0.068706f,0.200723f),
                new PointF(0.063993f,0.217468f),
                new PointF(0.059316f,0.235254f),
                new PointF(0.054667f,0.254096f),
                new PointF(0.050031f,0.274002f),
                new PointF(0.045391f,0.294976f),
                new PointF(0.040757f,0.316981f),
                new PointF(0.036195f,0.3399f),
                new PointF(0.031756f,0.363598f),
                new PointF(0.027494f,0.387921f),
                new PointF(0.02346f,0.412703f),
                new PointF(0.019705f,0.437756f),
                new PointF(0.016268f,0.462955f),
                new PointF(0.013183f,0.488207f),
                new PointF(0.010476f,0.513404f),
                new PointF(0.008168f,0.538423f),
                new PointF(0.006285f,0.563068f),
                new PointF(0.004875f,0.587116f),
                new PointF(0.003982f,0.610447f),
                new PointF(0.003636f,0.633011f),
                new PointF(0.003859f,0.654823f),
                new PointF(0.004646f,0.675898f),
                new PointF(0.006011f,0.69612f),
                new PointF(0.007988f,0.715342f),
                new PointF(0.010603f,0.733413f),
                new PointF(0.01387f,0.750186f),
                new PointF(0.017766f,0.765612f),
                new PointF(0.022244f,0.77963f),
                new PointF(0.027273f,0.792104f),
                new PointF(0.03282f,0.802926f),
                new PointF(0.038852f,0.812016f),
                new PointF(0.045328f,0.819391f),
                new PointF(0.052177f,0.825164f),
                new PointF(0.059326f,0.829426f),
                new PointF(0.066716f,0.832274f),
                new PointF(0.074302f,0.833803f),
                new PointF(0.082053f,0.83409f),
                new PointF(0.089942f,0.833289f),
                new PointF(0.09794f,0.831593f),
                new PointF(0.106021f,0.829178f),
                new PointF(0.114161f,0.826207f),
                new PointF(0.122347f,0.82277f),
                new PointF(0.130546f,0.818928f),
                new PointF(0.138702f,0.814774f),
                new PointF(0.146773f,0.810395f),
                new PointF(0.154722f,0.805864f),
                new PointF(0.162535f,0.801238f),
                new PointF(0.170237f,0.796519f),
                new PointF(0.17785f,0.791687f),
                new PointF(0.185391f,0.786728f),
                new PointF(0.192876f,0.781629f),
                new PointF(0.200309f,0.776399f),
                new PointF(0.20769f,0.771055f),
                new PointF(0.21503f,0.765595f),
                new PointF(0.222337f,0.76002f),
                new PointF(0.22962f,0.754329f),
                new PointF(0.236885f,0.748524f),
                new PointF(0.244133f,0.742614f),
                new PointF(0.251363f,0.736606f),
                new PointF(0.258578f,0.730507f),
                new PointF(0.265775f,0.724324f),
                new PointF(0.272958f,0.718062f),
                new PointF(0.280129f,0.711725f),
                new PointF(0.287292f,0.705316f),
                new PointF(0.29445f,0.698842f),
                new PointF(0.301604f,0.692308f),
                new PointF(0.30876f,0.685712f),
                new PointF(0.315914f,0.679063f),
                new PointF(0.323066f,0.672367f),
                new PointF(0.330216f,0.665628f),
                new PointF(0.337363f,0.658848f),
                new PointF(0.344513f,0.652028f),
                new PointF(0.351664f,0.645172f),
                new PointF(0.358814f,0.638287f),
                new PointF(0.365959f,0.631379f),
                new PointF(0.373102f,0.624451f),
                new PointF(0.380244f,0.617502f),
                new PointF(0.387379f,0.610542f),
                new PointF(0.394507f,0.603571f),
                new PointF(0.401626f,0.596592f),
                new PointF(0.408736f,0.589607f),
                new PointF(0.415836f,0.582618f),
                new PointF(0.422921f,0.575631f),
                new PointF(0.429989f,0.568649f),
                new PointF(0.437036f,0.561676f),
                new PointF(0.444062f,0.554714f),
                new PointF(0.451065f,0.547766f),
                new PointF(0.458041f,0.540837f),
                new PointF(0.464986f,0.53393f),
                new PointF(0.471899f,0.527051f),
                new PointF(0.478775f,0.520202f),
                new PointF(0.485612f,0.513389f),
                new PointF(0.492405f,0.506615f),
                new PointF(0.499151f,0.499887f),
                new PointF(0.505845f,0.493211f),
                new PointF(0.512486f,0.486591f),
                new PointF(0.519073f,0.480029f),
                new PointF(0.5256f,0.473527f),
                new PointF(0.532066f,0.467091f),
                new PointF(0.538463f,0.460725f),
                new PointF(0.544787f,0.454434f),
                new PointF(0.551031f,0.448225f),
                new PointF(0.557193f,0.442099f),
                new PointF(0.563269f,0.436058f),
                new PointF(0.569257f,0.430102f),
                new PointF(0.575151f,0.424232f),
                new PointF(0.580953f,0.418447f),
                new PointF(0.58665f,0.412758f),
                new PointF(0.592225f,0.40719f),
                new PointF(0.597658f,0.401762f),
                new PointF(0.602933f,0.396497f),
                new PointF(0.608035f,0.391409f),
                new PointF(0.612977f,0.386486f),
                new PointF(0.617779f,0.381706f),
                new PointF(0.622459f,0.377047f),
                new PointF(0.627037f,0.372491f),
                new PointF(0.631521f,0.368026f),
                new PointF(0.6359f,0.363665f),
                new PointF(0.640156f,0.359428f),
                new PointF(0.644273f,0.355331f),
                new PointF(0.648233f,0.351395f),
                new PointF(0.652028f,0.347628f),
                new PointF(0.655669f,0.344018f),
                new PointF(0.659166f,0.340553f),
                new PointF(0.662528f,0.337221f),
                new PointF(0.665764f,0.334011f),
                new PointF(0.668874f,0.330919f),
                new PointF(0.671859f,0.327947f),
                new PointF(0.67472f,0.325095f),
                new PointF(0.677459f,0.322362f),
                new PointF(0.680079f,0.319747f),
                new PointF(0.682582f,0.317249f),
                new PointF(0.684971f,0.314863f),
                new PointF(0.68725f,0.312586f),
                new PointF(0.689426f,0.310414f),
                new PointF(0.691504f,0.308342f),
                new PointF(0.69349f,0.306366f),
                new PointF(0.695389f,0.304479f),
                new PointF(0.697206f,0.302675f),
                new PointF(0.698944f,0.30095f),
                new PointF(0.700606f,0.299301f),
                new PointF(0.702193f,0.297725f),
                new PointF(0.703709f,0.296217f),
                new PointF(0.705163f,0.29477f),
                new PointF(0.706563f,0.293376f),
                new PointF(0.707918f,0.292027f),
                new PointF(0.709231f,0.290719f),
                new PointF(0.7105f,0.289453f),
                new PointF(0.711724f,0.288232f),
                new PointF(0.712901f,0.287057f),
                new PointF(0.714032f,0.285929f),
                new PointF(0.715117f,0.284845f),
                new PointF(0.716159f,0.283804f),
                new PointF(0.717159f,0.282806f),
                new PointF(0.718116f,0.28185f),
                new PointF(0.719033f,0.280935f),
                new PointF(0.719912f,0.280058f),
                new PointF(0.720753f,0.279219f),
                new PointF(0.721555f,0.27842f),
                new PointF(0.722315f,0.277662f),
                new PointF(0.723032f,0.276948f),
                new PointF(0.723702f,0.276282f),
                new PointF(0.724328f,0.27566f),
                new PointF(0.724914f,0.275078f),
                new PointF(0.725467f,0.27453f),
                new PointF(0.725992f,0.274008f),
                new PointF(0.726495f,0.273505f),
                new PointF(0.726975f,0.273025f),
                new PointF(0.727432f,0.272568f),
                new PointF(0.727864f,0.272136f),
                new PointF(0.728272f,0.271728f),
                new PointF(0.728656f,0.271344f),
                new PointF(0.72902f,0.27098f),
                new PointF(0.729361f,0.270639f),
                new PointF(0.729678f,0.270322f),
                new PointF(0.729969f,0.270031f),
                new PointF(0.730234f,0.269766f),
                new PointF(0.730474f,0.269526f),
                new PointF(0.730693f,0.269307f),
                new PointF(0.730896f,0.269104f),
                new PointF(0.731089f,0.268911f),
                new PointF(0.73128f,0.26872f),
                new PointF(0.731467f,0.268533f),
                new PointF(0.73165f,0.26835f),
                new PointF(0.731826f,0.268174f),
                new PointF(0.731993f,0.268007f),
                new PointF(0.73215f,0.26785f),
                new PointF(0.7323f,0.2677f),
                new PointF(0.732443f,0.267557f),
                new PointF(0.732581f,0.267419f),
                new PointF(0.732719f,0.267281f),
                new PointF(0.732859f,0.267141f),
                new PointF(0.733f,0.267f),
                new PointF(0.733142f,0.266858f),
                new PointF(0.733281f,0.266719f),
                new PointF(0.733417f,0.266583f),
                new PointF(0.733551f,0.266449f),
                new PointF(0.733683f,0.266317f),
                new PointF(0.733813f,0.266187f),
                new PointF(0.733936f,0.266064f),
                new PointF(0.734047f,0.265953f),
                new PointF(0.734143f,0.265857f),
                new PointF(0.734221f,0.265779f),
                new PointF(0.734286f,0.265714f),
                new PointF(0.734341f,0.265659f),
                new PointF(0.73439f,0.26561f),
                new PointF(0.734438f,0.265562f),
                new PointF(0.734482f,0.265518f),
                new PointF(0.734523f,0.265477f),
                new PointF(0.73456f,0.26544f),
                new PointF(0.734592f,0.265408f),
                new PointF(0.734621f,0.265379f),
                new PointF(0.734649f,0.265351f),
                new PointF(0.734673f,0.265327f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.73469f,0.26531f),
                new PointF(0.17556f,0.005294f)

            };

            // Hands the freshly built array to the caller. Because each call allocates its own
            // array, a caller may change it without affecting any other caller.
            return points;

        }
        /// <summary>
        /// A second static table with the same layout: a new array on each call, with the final
        /// entry equal to the first. Update takes its outline from CCIE31diagramCurve, not from
        /// this method. Fed through the same loop, this table would also produce a closed outline,
        /// because the wrap to index 0 and the repeated first entry agree.
        /// </summary>
        public static PointF[] CCIE64diagramCurve()
        {

            // Entries are joined in the listed order when this table is used as an outline. The
            // trailing comma after the final entry is allowed in a C# array initialiser and adds
            // no element.
            PointF[] points = new PointF[]
            {
                new PointF(0.182218f,0.019978f),
                new PointF(0.182195f,0.019971f),
                new PointF(0.182172f,0.019966f),
                new PointF(0.182149f,0.019957f),
                new PointF(0.182124f,0.019947f),
                new PointF(0.182098f,0.019938f),
                new PointF(0.182069f,0.019928f),
                new PointF(0.182037f,0.019918f),
                new PointF(0.182003f,0.019908f),
                new PointF(0.181962f,0.019895f),
                new PointF(0.181923f,0.019879f),
                new PointF(0.181882f,0.019861f),
                new PointF(0.18183f,0.01985f),
                new PointF(0.18178f,0.019833f),
                new PointF(0.181727f,0.019811f),
                new PointF(0.181671f,0.019797f),
                new PointF(0.181612f,0.019778f),
                new PointF(0.181551f,0.019756f),
                new PointF(0.181482f,0.019735f),
                new PointF(0.181411f,0.019711f),
                new PointF(0.181333f,0.019685f),
                new PointF(0.181252f,0.019658f),
                new PointF(0.181171f,0.01963f),
                new PointF(0.181086f,0.019602f),
                new PointF(0.180997f,0.019572f),
                new PointF(0.180906f,0.019542f),
                new PointF(0.180801f,0.019513f),
                new PointF(0.180696f,0.019475f),
                new PointF(0.180578f,0.019434f),
                new PointF(0.180449f,0.019392f),
                new PointF(0.180313f,0.019348f),
                new PointF(0.180159f,0.019289f),
                new PointF(0.18f,0.019241f),
                new PointF(0.17983f,0.019177f),
                new PointF(0.179651f,0.019112f),
                new PointF(0.179466f,0.019044f),
                new PointF(0.179271f,0.018969f),
                new PointF(0.179064f,0.018906f),
                new PointF(0.178849f,0.018839f),
                new PointF(0.17862f,0.018771f),
                new PointF(0.178387f,0.018711f),
                new PointF(0.178151f,0.018653f),
                new PointF(0.177899f,0.018586f),
                new PointF(0.177649f,0.018525f),
                new PointF(0.177389f,0.018463f),
                new PointF(0.177122f,0.018402f),
                new PointF(0.17684f,0.018341f),
                new PointF(0.17653f,0.018291f),
                new PointF(0.176209f,0.018232f),
                new PointF(0.175861f,0.018181f),
                new PointF(0.175488f,0.018134f),
                new PointF(0.175085f,0.018083f),
                new PointF(0.174654f,0.018017f),
                new PointF(0.174199f,0.017943f),
                new PointF(0.173723f,0.01787f),
                new PointF(0.173231f,0.017806f),
                new PointF(0.172723f,0.017756f),
                new PointF(0.172208f,0.017724f),
                new PointF(0.171684f,0.017727f),
                new PointF(0.171159f,0.017766f),
                new PointF(0.170634f,0.017849f),
                new PointF(0.1701f,0.017969f),
                new PointF(0.169568f,0.018114f),
                new PointF(0.16902f,0.018284f),
                new PointF(0.168462f,0.01848f),
                new PointF(0.167902f,0.018708f),
                new PointF(0.167333f,0.018968f),
                new PointF(0.166762f,0.019246f),
                new PointF(0.166186f,0.01956f),
                new PointF(0.165607f,0.019911f),
                new PointF(0.165027f,0.020283f),
                new PointF(0.164451f,0.020682f),
                new PointF(0.163883f,0.021099f),
                new PointF(0.163318f,0.021528f),
                new PointF(0.162751f,0.02199f),
                new PointF(0.16217f,0.022487f),
                new PointF(0.161589f,0.023024f),
                new PointF(0.160984f,0.02361f),
                new PointF(0.160358f,0.024251f),
                new PointF(0.159706f,0.024954f),
                new PointF(0.159022f,0.025725f),
                new PointF(0.15832f,0.02653f),
                new PointF(0.157612f,0.027342f),
                new PointF(0.156892f,0.028181f),
                new PointF(0.156153f,0.029066f),
                new PointF(0.155391f,0.030017f),
                new PointF(0.154598f,0.031053f),
                new PointF(0.153769f,0.032194f),
                new PointF(0.152897f,0.033459f),
                new PointF(0.151977f,0.034861f),
                new PointF(0.151001f,0.036439f),
                new PointF(0.15001f,0.038086f),
                new PointF(0.149031f,0.03974f),
                new PointF(0.148043f,0.041448f),
                new PointF(0.147021f,0.043258f),
                new PointF(0.145945f,0.045217f),
                new PointF(0.144788f,0.047373f),
                new PointF(0.14353f,0.04977f),
                new PointF(0.142149f,0.052467f),
                new PointF(0.14062f,0.0555f),
                new PointF(0.138922f,0.05892f),
                new PointF(0.137143f,0.062497f),
                new PointF(0.13538f,0.066053f),
                new PointF(0.133564f,0.069716f),
                new PointF(0.131628f,0.073612f),
                new PointF(0.12952f,0.07787f),
                new PointF(0.127184f,0.082616f),
                new PointF(0.124602f,0.087978f),
                new PointF(0.121766f,0.094084f),
                new PointF(0.118589f,0.101061f),
                new PointF(0.11518f,0.10904f),
                new PointF(0.111711f,0.117809f),
                new PointF(0.108041f,0.12714f),
                new PointF(0.104128f,0.137089f),
                new PointF(0.100014f,0.147718f),
                new PointF(0.095732f,0.15909f),
                new PointF(0.091311f,0.171265f),
                new PointF(0.086777f,0.1843f),
                new PointF(0.082157f,0.198274f),
                new PointF(0.077482f,0.213231f),
                new PointF(0.072777f,0.229239f),
                new PointF(0.067816f,0.246541f),
                new PointF(0.062437f,0.265234f),
                new PointF(0.05678f,0.285099f),
                new PointF(0.05099f,0.30593f),
                new PointF(0.045194f,0.327537f),
                new PointF(0.039531f,0.349718f),
                new PointF(0.034145f,0.372263f),
                new PointF(0.029166f,0.39498f),
                new PointF(0.02474f,0.417662f),
                new PointF(0.020987f,0.440113f),
                new PointF(0.017705f,0.463082f),
                new PointF(0.014628f,0.487198f),
                new PointF(0.011822f,0.512071f),
                new PointF(0.009358f,0.537309f),
                new PointF(0.007302f,0.562523f),
                new PointF(0.005725f,0.587321f),
                new PointF(0.004697f,0.611313f),
                new PointF(0.004281f,0.634109f),
                new PointF(0.004559f,0.655314f),
                new PointF(0.005586f,0.674543f),
                new PointF(0.007435f,0.692178f),
                new PointF(0.010071f,0.708839f),
                new PointF(0.013411f,0.724485f),
                new PointF(0.017374f,0.739078f),
                new PointF(0.021874f,0.752578f),
                new PointF(0.026828f,0.764952f),
                new PointF(0.032156f,0.776141f),
                new PointF(0.037772f,0.786126f),
                new PointF(0.043598f,0.794857f),
                new PointF(0.04954f,0.802302f),
                new PointF(0.0558f,0.80818f),
                new PointF(0.062554f,0.812377f),
                new PointF(0.069726f,0.815109f),
                new PointF(0.077244f,0.816566f),
                new PointF(0.085024f,0.816976f),
                new PointF(0.092995f,0.81652f),
                new PointF(0.101079f,0.815409f),
                new PointF(0.109199f,0.813848f),
                new PointF(0.117276f,0.812043f),
                new PointF(0.125236f,0.810194f),
                new PointF(0.133216f,0.807952f),
                new PointF(0.14138f,0.804898f),
                new PointF(0.149651f,0.801183f),
                new PointF(0.158017f,0.796891f),
                new PointF(0.166408f,0.792172f),
                new PointF(0.174775f,0.787131f),
                new PointF(0.183074f,0.781897f),
                new PointF(0.19126f,0.776595f),
                new PointF(0.19926f,0.771359f),
                new PointF(0.207057f,0.766282f),
                new PointF(0.21464f,0.76126f),
                new PointF(0.222066f,0.756094f),
                new PointF(0.229362f,0.750797f),
                new PointF(0.23655f,0.74538f),
                new PointF(0.243642f,0.739873f),
                new PointF(0.25067f,0.734269f),
                new PointF(0.25766f,0.728601f),
                new PointF(0.264627f,0.722872f),
                new PointF(0.271596f,0.7171f),
                new PointF(0.278588f,0.7113f),
                new PointF(0.285581f,0.705445f),
                new PointF(0.292539f,0.699506f),
                new PointF(0.299468f,0.693488f),
                new PointF(0.30636f,0.687413f),
                new PointF(0.31323f,0.681278f),
                new PointF(0.320079f,0.6751f),
                new PointF(0.326904f,0.668877f),
                new PointF(0.333714f,0.66263f),
                new PointF(0.340511f,0.656364f),
                new PointF(0.347296f,0.65009f),
                new PointF(0.354082f,0.643787f),
                new PointF(0.360869f,0.637436f),
                new PointF(0.367651f,0.631043f),
                new PointF(0.37442f,0.624621f),
                new PointF(0.381161f,0.618164f),
                new PointF(0.387871f,0.611694f),
                new PointF(0.39454f,0.605214f),
                new PointF(0.40116f,0.59873f),
                new PointF(0.40772f,0.592252f),
                new PointF(0.414213f,0.585787f),
                new PointF(0.420698f,0.579302f),
                new PointF(0.427229f,0.572771f),
                new PointF(0.433789f,0.566211f),
                new PointF(0.44036f,0.55964f),
                new PointF(0.446924f,0.553076f),
                new PointF(0.453464f,0.546536f),
                new PointF(0.459963f,0.540037f),
                new PointF(0.466404f,0.533596f),
                new PointF(0.472768f,0.527232f),
                new PointF(0.479038f,0.520962f),
                new PointF(0.485242f,0.514758f),
                new PointF(0.491413f,0.508587f),
                new PointF(0.497542f,0.502458f),
                new PointF(0.50362f,0.49638f),
                new PointF(0.509641f,0.490359f),
                new PointF(0.515594f,0.484406f),
                new PointF(0.521471f,0.478529f),
                new PointF(0.527264f,0.472736f),
                new PointF(0.53296f,0.46704f),
                new PointF(0.53856f,0.46144f),
                new PointF(0.544082f,0.455918f),
                new PointF(0.549537f,0.450463f),
                new PointF(0.554921f,0.445079f),
                new PointF(0.560219f,0.439781f),
                new PointF(0.565444f,0.434556f),
                new PointF(0.570568f,0.429432f),
                new PointF(0.57559f,0.42441f),
                new PointF(0.580502f,0.419498f),
                new PointF(0.585296f,0.414704f),
                new PointF(0.58996f,0.41004f),
                new PointF(0.594512f,0.405488f),
                new PointF(0.598946f,0.401054f),
                new PointF(0.603271f,0.396729f),
                new PointF(0.607487f,0.392513f),
                new PointF(0.611597f,0.388403f),
                new PointF(0.615604f,0.384396f),
                new PointF(0.619508f,0.380492f),
                new PointF(0.623312f,0.376688f),
                new PointF(0.627019f,0.372981f),
                new PointF(0.630629f,0.369371f),
                new PointF(0.634137f,0.365863f),
                new PointF(0.637539f,0.362461f),
                new PointF(0.640836f,0.359164f),
                new PointF(0.644031f,0.355969f),
                new PointF(0.647127f,0.352873f),
                new PointF(0.650128f,0.349872f),
                new PointF(0.653035f,0.346965f),
                new PointF(0.655851f,0.344149f),
                new PointF(0.65858f,0.34142f),
                new PointF(0.661224f,0.338776f),
                new PointF(0.663777f,0.336223f),
                new PointF(0.666239f,0.333761f),
                new PointF(0.6686f,0.3314f),
                new PointF(0.670873f,0.329127f),
                new PointF(0.673055f,0.326945f),
                new PointF(0.675148f,0.324852f),
                new PointF(0.67716f,0.32284f),
                new PointF(0.679075f,0.320925f),
                new PointF(0.680911f,0.319089f),
                new PointF(0.68266f,0.31734f),
                new PointF(0.684307f,0.315693f),
                new PointF(0.685819f,0.314181f),
                new PointF(0.687221f,0.312779f),
                new PointF(0.68853f,0.31147f),
                new PointF(0.689759f,0.310241f),
                new PointF(0.690945f,0.309055f),
                new PointF(0.692088f,0.307912f),
                new PointF(0.693213f,0.306787f),
                new PointF(0.694338f,0.305662f),
                new PointF(0.695483f,0.304517f),
                new PointF(0.696632f,0.303368f),
                new PointF(0.697757f,0.302243f),
                new PointF(0.698859f,0.301141f),
                new PointF(0.699936f,0.300064f),
                new PointF(0.700989f,0.299011f),
                new PointF(0.702017f,0.297983f),
                new PointF(0.703019f,0.296981f),
                new PointF(0.703996f,0.296004f),
                new PointF(0.704947f,0.295053f),
                new PointF(0.705873f,0.294127f),
                new PointF(0.706782f,0.293218f),
                new PointF(0.70768f,0.29232f),
                new PointF(0.708561f,0.291439f),
                new PointF(0.709419f,0.290581f),
                new PointF(0.710249f,0.289751f),
                new PointF(0.71104f,0.28896f),
                new PointF(0.711791f,0.288209f),
                new PointF(0.712491f,0.287509f),
                new PointF(0.713132f,0.286868f),
                new PointF(0.713713f,0.286287f),
                new PointF(0.714218f,0.285782f),
                new PointF(0.714652f,0.285348f),
                new PointF(0.715021f,0.284979f),
                new PointF(0.71534f,0.28466f),
                new PointF(0.715619f,0.284381f),
                new PointF(0.715868f,0.284132f),
                new PointF(0.7161f,0.2839f),
                new PointF(0.716323f,0.283677f),
                new PointF(0.716549f,0.283451f),
                new PointF(0.71679f,0.28321f),
                new PointF(0.717034f,0.282966f),
                new PointF(0.717272f,0.282728f),
                new PointF(0.717482f,0.282518f),
                new PointF(0.717692f,0.282308f),
                new PointF(0.717887f,0.282113f),
                new PointF(0.71808f,0.28192f),
                new PointF(0.718252f,0.281748f),
                new PointF(0.71842f,0.28158f),
                new PointF(0.71858f,0.28142f),
                new PointF(0.718732f,0.281268f),
                new PointF(0.718875f,0.281125f),
                new PointF(0.719007f,0.280993f),
                new PointF(0.719128f,0.280872f),
                new PointF(0.71924f,0.28076f),
                new PointF(0.719344f,0.280656f),
                new PointF(0.71944f,0.28056f),
                new PointF(0.719529f,0.280471f),
                new PointF(0.719612f,0.280388f),
                new PointF(0.719689f,0.280311f),
                new PointF(0.719763f,0.280237f),
                new PointF(0.71983f,0.28017f),
                new PointF(0.719888f,0.280112f),
                new PointF(0.719935f,0.280065f),
                new PointF(0.71998f,0.28002f),
                new PointF(0.720016f,0.279984f),
                new PointF(0.72005f,0.27995f),
                new PointF(0.720081f,0.279919f),
                new PointF(0.720107f,0.279893f),
                new PointF(0.720139f,0.279861f),
                new PointF(0.72016f,0.27984f),
                new PointF(0.720194f,0.279806f),
                new PointF(0.720221f,0.279779f),
                new PointF(0.720247f,0.279753f),
                new PointF(0.720275f,0.279725f),
                new PointF(0.720296f,0.279704f),
                new PointF(0.720314f,0.279686f),
                new PointF(0.720331f,0.279669f),
                new PointF(0.720344f,0.279656f),
                new PointF(0.720354f,0.279646f),
                new PointF(0.720358f,0.279642f),
                new PointF(0.720359f,0.279641f),
                new PointF(0.720355f,0.279645f),
                new PointF(0.720348f,0.279652f),
                new PointF(0.720338f,0.279662f),
                new PointF(0.720324f,0.279676f),
                new PointF(0.720308f,0.279692f),
                new PointF(0.72029f,0.27971f),
                new PointF(0.72027f,0.27973f),
                new PointF(0.720248f,0.279752f),
                new PointF(0.720227f,0.279773f),
                new PointF(0.720205f,0.279795f),
                new PointF(0.720178f,0.279822f),
                new PointF(0.72015f,0.27985f),
                new PointF(0.720121f,0.279879f),
                new PointF(0.72009f,0.27991f),
                new PointF(0.720056f,0.279944f),
                new PointF(0.720022f,0.279978f),
                new PointF(0.719987f,0.280013f),
                new PointF(0.719949f,0.280051f),
                new PointF(0.719911f,0.280089f),
                new PointF(0.719871f,0.280129f),
                new PointF(0.719829f,0.280171f),
                new PointF(0.719783f,0.280217f),
                new PointF(0.719739f,0.280261f),
                new PointF(0.719694f,0.280306f),
                new PointF(0.719638f,0.280362f),
                new PointF(0.719598f,0.280402f),
                new PointF(0.719546f,0.280454f),
                new PointF(0.719495f,0.280505f),
                new PointF(0.719447f,0.280553f),
                new PointF(0.719396f,0.280604f),
                new PointF(0.719345f,0.280655f),
                new PointF(0.719293f,0.280707f),
                new PointF(0.71924f,0.28076f),
                new PointF(0.719186f,0.280814f),
                new PointF(0.719131f,0.280869f),
                new PointF(0.719076f,0.280924f),
                new PointF(0.71902f,0.28098f),
                new PointF(0.718963f,0.281037f),
                new PointF(0.718906f,0.281094f),
                new PointF(0.718848f,0.281152f),
                new PointF(0.718789f,0.281211f),
                new PointF(0.71873f,0.28127f),
                new PointF(0.718669f,0.281331f),
                new PointF(0.718609f,0.281391f),
                new PointF(0.718548f,0.281452f),
                new PointF(0.71848f,0.28152f),
                new PointF(0.718422f,0.281578f),
                new PointF(0.718357f,0.281643f),
                new PointF(0.718292f,0.281708f),
                new PointF(0.718228f,0.281772f),
                new PointF(0.71816f,0.28184f),
                new PointF(0.718099f,0.281901f),
                new PointF(0.718028f,0.281972f),
                new PointF(0.717959f,0.282041f),
                new PointF(0.717888f,0.282112f),
                new PointF(0.717821f,0.282179f),
                new PointF(0.717748f,0.282252f),
                new PointF(0.717677f,0.282323f),
                new PointF(0.717607f,0.282393f),
                new PointF(0.717536f,0.282464f),
                new PointF(0.717462f,0.282538f),
                new PointF(0.717391f,0.282609f),
                new PointF(0.717319f,0.282681f),
                new PointF(0.71724f,0.28276f),
                new PointF(0.717159f,0.282841f),
                new PointF(0.717089f,0.282911f),
                new PointF(0.717013f,0.282987f),
                new PointF(0.716936f,0.283064f),
                new PointF(0.716859f,0.283141f),
                new PointF(0.716781f,0.283219f),
                new PointF(0.716703f,0.283297f),
                new PointF(0.716624f,0.283376f),
                new PointF(0.716544f,0.283456f),
                new PointF(0.716464f,0.283536f),
                new PointF(0.716384f,0.283616f),
                new PointF(0.716303f,0.283697f),
                new PointF(0.716221f,0.283779f),
                new PointF(0.716139f,0.283861f),
                new PointF(0.716057f,0.283943f),
                new PointF(0.715974f,0.284026f),
                new PointF(0.71589f,0.28411f),
                new PointF(0.715807f,0.284193f),
                new PointF(0.715722f,0.284278f),
                new PointF(0.715637f,0.284363f),
                new PointF(0.715553f,0.284447f),
                new PointF(0.715466f,0.284534f),
                new PointF(0.71538f,0.28462f),
                new PointF(0.715293f,0.284707f),
                new PointF(0.715208f,0.284792f),
                new PointF(0.71512f,0.28488f),
                new PointF(0.715033f,0.284967f),
                new PointF(0.714948f,0.285052f),
                new PointF(0.71486f,0.28514f),
                new PointF(0.71477f,0.28523f),
                new PointF(0.714683f,0.285317f),
                new PointF(0.714592f,0.285408f),
                new PointF(0.714501f,0.285499f),
                new PointF(0.714418f,0.285582f),
                new PointF(0.714325f,0.285675f),
                new PointF(0.71424f,0.28576f),
                new PointF(0.714145f,0.285855f),
                new PointF(0.714054f,0.285946f),
                new PointF(0.713963f,0.286037f),
                new PointF(0.713872f,0.286128f),
                new PointF(0.71378f,0.28622f),
                new PointF(0.713688f,0.286312f),
                new PointF(0.713596f,0.286404f),
                new PointF(0.713504f,0.286496f),
                new PointF(0.713411f,0.286589f),
                new PointF(0.713319f,0.286681f),
                new PointF(0.713224f,0.286776f),
                new PointF(0.713131f,0.286869f),
                new PointF(0.713038f,0.286962f),
                new PointF(0.712943f,0.287057f),
                new PointF(0.712849f,0.287151f),
                new PointF(0.712759f,0.287241f),
                new PointF(0.712661f,0.287339f),
                new PointF(0.712567f,0.287433f),
                new PointF(0.712471f,0.287529f),
                new PointF(0.712377f,0.287623f),
                new PointF(0.712284f,0.287716f),
                new PointF(0.712187f,0.287813f),
                new PointF(0.712095f,0.287905f),
                new PointF(0.711999f,0.288001f),
                new PointF(0.711903f,0.288097f),
                new PointF(0.711809f,0.288191f),
                new PointF(0.711713f,0.288287f),
                new PointF(0.711619f,0.288381f),
                new PointF(0.711523f,0.288477f),
                new PointF(0.182218f,0.019978f),
            };

            // Returns a new array on each call, so callers cannot affect one another through it.
            return points;

        }

        #endregion
        #region fields information
        /// <summary>
        /// The five IDs are static and readonly, so every instance uses the same values. Each one
        /// is passed to _CreateProperty by exactly one lazy getter below, and all five are
        /// distinct. This one belongs to the line colour property.
        /// </summary>
        public static readonly Guid _fieldID_LineColor = new Guid("4156daed-5eee-4220-aa2e-4b699236ea9a");
        /// <summary>
        /// Identifies the line width property in its lazy getter.
        /// </summary>
        public static readonly Guid _fieldID_LineWidth = new Guid("84334535-d357-461d-92cb-e9ff9f55c210");
        /// <summary>
        /// Identifies the line type property, whose value is an ObjectID.
        /// </summary>
        public static readonly Guid _fieldID_LineType = new Guid("1fe36732-8efc-4a03-b374-b3df7914e584");
        /// <summary>
        /// Identifies the fill colour property.
        /// </summary>
        public static readonly Guid _fieldID_FillColor = new Guid("b89ac9d6-0c38-4978-a7bb-c8a2b485592c");
        /// <summary>
        /// Identifies the equation container that Update reads to cut the region.
        /// </summary>
        public static readonly Guid _fieldID_Equations = new Guid("c0414a80-6323-47ba-8ddc-129af722be4d");
        #endregion fields information

        #region methods and properties of persistent properties
        /// <summary>
        /// Null until _prop_LineColor is first read or explicitly set. After that it holds the
        /// property object that LineColor reads and writes.
        /// </summary>
        private IValueProperty<System.Drawing.Color> _m_prop_LineColor;
        /// <summary>
        /// The getter creates the property through _CreateProperty with the line colour field ID
        /// when the backing field is null, and returns the stored object on later reads. The setter
        /// stores whatever it is given. Setting null makes the next read create a fresh property
        /// through _CreateProperty.
        /// </summary>
        public virtual IValueProperty<System.Drawing.Color> _prop_LineColor
        {
            get
            {
                // A reference comparison, as in Region. _CreateProperty fills the backing field
                // through the ref argument, so the return on the next line sees the new object.
                if ((object)_m_prop_LineColor == null)
                    _CreateProperty(_fieldID_LineColor, ref _m_prop_LineColor);
                return _m_prop_LineColor;
            }
            set
            {
                // Replaces the property object without any check. From then on, LineColor reads
                // and writes the new object.
                _m_prop_LineColor = value;
            }
        }
        /// <summary>
        /// Convenience wrapper over the property's Value. Each get or set goes through
        /// _prop_LineColor, so the first use of either one creates the property.
        /// </summary>
        public System.Drawing.Color LineColor
        {
            get
            {
                return _prop_LineColor.Value;
            }
            set
            {
                _prop_LineColor.Value = value;
            }
        }

        /// <summary>
        /// Backing field for the line width property. Null until the getter below first creates it
        /// or a setter assigns it.
        /// </summary>
        private IValueProperty<float> _m_prop_LineWidth;
        /// <summary>
        /// Same lazy pattern as _prop_LineColor, keyed by _fieldID_LineWidth. Assigning null
        /// through the setter makes the next read create a new property.
        /// </summary>
        public virtual IValueProperty<float> _prop_LineWidth
        {
            get
            {
                // Creates the property only on the first read. _CreateProperty assigns the backing
                // field through ref before it is returned.
                if ((object)_m_prop_LineWidth == null)
                    _CreateProperty(_fieldID_LineWidth, ref _m_prop_LineWidth);
                return _m_prop_LineWidth;
            }
            set
            {
                _m_prop_LineWidth = value;
            }
        }
        /// <summary>
        /// Reads and writes the float held by the line width property. Both directions trigger the
        /// lazy creation. No range or sign check is made here, so any float, including zero or a
        /// negative value, is stored as given.
        /// </summary>
        public float LineWidth
        {
            get
            {
                return _prop_LineWidth.Value;
            }
            set
            {
                _prop_LineWidth.Value = value;
            }
        }

        /// <summary>
        /// Backing field for the line type property, which holds an ObjectID. Null until first
        /// created or set.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_LineType;
        /// <summary>
        /// Same lazy pattern as the other value properties, keyed by _fieldID_LineType.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_LineType
        {
            get
            {
                // Creates the property on first access, passing the backing field by ref so that
                // it is filled in place.
                if ((object)_m_prop_LineType == null)
                    _CreateProperty(_fieldID_LineType, ref _m_prop_LineType);
                return _m_prop_LineType;
            }
            set
            {
                _m_prop_LineType = value;
            }
        }
        /// <summary>
        /// Passes the ObjectID straight through to the property's Value in both directions. No
        /// lookup or validation of the ID happens in this class.
        /// </summary>
        public VELNENEX.Core.ObjectID LineType
        {
            get
            {
                return _prop_LineType.Value;
            }
            set
            {
                _prop_LineType.Value = value;
            }
        }

        /// <summary>
        /// Backing field for the fill colour property. Null until first created or set.
        /// </summary>
        private IValueProperty<System.Drawing.Color> _m_prop_FillColor;
        /// <summary>
        /// Same lazy pattern, keyed by _fieldID_FillColor. A null assignment makes the next read
        /// create a new property.
        /// </summary>
        public virtual IValueProperty<System.Drawing.Color> _prop_FillColor
        {
            get
            {
                // Creates the property only when the field is null, so an object assigned through
                // the setter is kept and returned as given.
                if ((object)_m_prop_FillColor == null)
                    _CreateProperty(_fieldID_FillColor, ref _m_prop_FillColor);
                return _m_prop_FillColor;
            }
            set
            {
                _m_prop_FillColor = value;
            }
        }
        /// <summary>
        /// Reads and writes the fill colour through the property's Value. The first use of either
        /// side creates the property.
        /// </summary>
        public System.Drawing.Color FillColor
        {
            get
            {
                return _prop_FillColor.Value;
            }
            set
            {
                _prop_FillColor.Value = value;
            }
        }

        /// <summary>
        /// Backing field for the equation container. Update reaches it through _prop_Equations, so
        /// the container exists after the first Update even if nothing else touched it.
        /// </summary>
        private IContainerValueProperty<Equation> _m_prop_Equations;
        /// <summary>
        /// Lazy getter keyed by _fieldID_Equations, following the same pattern as the value
        /// properties. Its setter stores a replacement container without rebuilding the region, so
        /// Update must be called again for the new equations to take effect.
        /// </summary>
        public virtual IContainerValueProperty<Equation> _prop_Equations
        {
            get
            {
                // Creates the container on first access. Every later read, including the loop in
                // Update, sees the same object until the setter replaces it.
                if ((object)_m_prop_Equations == null)
                    _CreateProperty(_fieldID_Equations, ref _m_prop_Equations);
                return _m_prop_Equations;
            }
            set
            {
                _m_prop_Equations = value;
            }
        }
        /// <summary>
        /// Unlike the value wrappers above, this exposes the container object itself, not a value
        /// inside it. Callers therefore change the same container that Update iterates.
        /// </summary>
        public VELNENEX.Core.IContainerValueProperty<Equation> Equations
        {
            get
            {
                // Returns the container through the lazy getter, so reading Equations creates it
                // if needed.
                return _prop_Equations;
            }
            set
            {
                // Swaps in another container object, with no copy and no rebuild. The region keeps
                // its old cuts until Update runs again.
                _prop_Equations = value;
            }
        }

        #endregion methods and properties of persistent properties

    }
}
