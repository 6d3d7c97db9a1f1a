/*
 * Base importer for function lines. It adds a Text to printText column mapping and reads the min
 * and max limits of the current record into a FunctionLine.
 */
using VELNENEX.Core;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportLimesFunction : ImportLimes
    {
        protected ImportLimesProgram.ProgramFlags m_Flags;
        public ImportLimesFunction(ImportLimesContext context)
            : base(context)
        {
            fieldMap.Add("Text", "printText");
            m_Flags = null;
        }

        /// <summary>
        /// Stores the program flags for the limit setters below; this default only writes a console
        /// notice and returns a single NullObjectID.
        /// </summary>
        public virtual ObjectID[] Execute(string progID, ImportLimesContext.FunctionLine functionline, ImportLimesProgram.ProgramFlags flags)
        {
            m_Flags = flags;
            System.Console.WriteLine("Function not impelemented : {0}", functionline.Name);
            return new ObjectID[]{
                VELNENEX.Core.Standard.NullObjectID
            };
        }

        public virtual void setMinExpression(ImportLimesContext.FunctionLine function)
        {
            float factor;
            int index = 0;
            // m_Flags stays null until Execute runs, so calling this earlier always takes the
            // plain-value branch.
            if (m_Flags != null && m_Flags.UseSpecialFunctions)
            { // USE SPECIAL FUNCTIONs
                index = m_Context.GetInt("SfminFunction");
            }
            // For example, with special functions on and SfminFunction=3, index 3 is kept and the
            // factor comes from SfminFactor. With SfminFunction=0 or the flags off, the index
            // becomes -1 and the factor is MinValue.
            if (0 < index)
            {
                factor = m_Context.GetFloat("SfminFactor");
            }
            else
            {
                index = -1;
                factor = m_Context.GetFloat("MinValue");
            }
            function.setMinimum(factor, index);
        }
        public virtual void setMaxExpression(ImportLimesContext.FunctionLine function)
        {
            float factor;
            int index = 0;
            // Follows the same rule as the minimum, using SfmaxFunction, SfmaxFactor and MaxValue.
            if (m_Flags != null && m_Flags.UseSpecialFunctions)
            { // USE SPECIAL FUNCTIONs
                index = m_Context.GetInt("SfmaxFunction");
            }
            if (0 < index)
            {
                factor = m_Context.GetFloat("SfmaxFactor");
            }
            else
            {
                index = -1;
                factor = m_Context.GetFloat("MaxValue");
            }
            function.setMaximum(factor, index);
        }
    }
}
