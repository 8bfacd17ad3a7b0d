/*
 * PowerShell argument transformation that rewrites script blocks so that $_ and $PSItem become
 * $($args[0]); the resulting block then reads its input from its first positional argument instead
 * of the pipeline variable. PSObject wrappers are unwrapped first, arrays are handled element by
 * element, and values that are not script blocks pass through unchanged.
 */
using System.Management.Automation;
using System.Text.RegularExpressions;

namespace it.dorsarel.ps.mysql
{
    public class ScriptBlockTransformationAttribute : ArgumentTransformationAttribute
    {
        protected ScriptBlock RemoveAlias(ScriptBlock scriptBlock)
        {
            // In the regex replacement, "$$" stands for a literal "$", so both rewrites yield the
            // same text $($args[0]); each letter class matches either case, e.g. $PsItem.
            return ScriptBlock.Create(Regex.Replace(scriptBlock.ToString().Replace("$_", "$($args[0])"), @"[$][P|p][S|s][I|i][T|t][E|e][M|m]", "$$($$args[0])"));
        }

        protected object RemoveAlias(object inputData)
        {
            // Unwraps the PowerShell wrapper so a bound script block is recognised as ScriptBlock.
            if (inputData is PSObject)
                inputData = (inputData as PSObject).BaseObject;

            if (inputData is ScriptBlock)
                inputData = RemoveAlias(inputData as ScriptBlock);

            return inputData;
        }

        /// <summary>
        /// Modifies the array passed in, in place, and returns that same array.
        /// </summary>
        protected object[] RemoveAlias(object[] inputData)
        {
            for (int i = 0; i < inputData.Length; i++)
                inputData[i] = RemoveAlias(inputData[i]);

            return inputData;
        }

        public override object Transform(EngineIntrinsics engineIntrinsics, object inputData)
        {
            if (!(inputData is object[]))
                return RemoveAlias(inputData);
            else
                return RemoveAlias(inputData as object[]);
        }
    }
}
