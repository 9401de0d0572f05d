/*
 * Holds the string constant naming the genotyping node.
 */
namespace DataAccess.Constants
{
    public static class APTNodeNames
    {
        public const string GenotypingNode = "genotyping-node";
    }
}
