/*
 * Compares a byte count with Size under Operator: files are measured by their length on disk, zip
 * entries by their uncompressed size.
 */
using System;
using System.Text;

namespace Ionic
{

    internal class SizeCriterion : SelectionCriterion
    {
        internal ComparisonOperator Operator;
        internal Int64 Size;

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("size ").Append(EnumUtil.GetDescription(Operator)).Append(" ").Append(Size.ToString());
            return sb.ToString();
        }

        internal override bool Evaluate(String filename)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(filename);
            // FileInfo.Length throws if the file does not exist, so a missing path raises an
            // exception rather than returning false.
            return _Evaluate(fi.Length);
        }

        private bool _Evaluate(Int64 Length)
        {
            bool result = false;

            switch (Operator)
            {
                case ComparisonOperator.GreaterThanOrEqualTo:
                    // With Size 1024, a 1024-byte length passes here but fails GreaterThan.
                    result = (Length >= Size);
                    break;
                case ComparisonOperator.GreaterThan:
                    result = (Length > Size);
                    break;
                case ComparisonOperator.LesserThanOrEqualTo:
                    result = (Length <= Size);
                    break;
                case ComparisonOperator.LesserThan:
                    result = (Length < Size);
                    break;
                case ComparisonOperator.EqualTo:
                    result = (Length == Size);
                    break;
                case ComparisonOperator.NotEqualTo:
                    result = (Length != Size);
                    break;
                default:
                    // An Operator value outside the six handled ones throws instead of counting as
                    // a mismatch.
                    throw new ArgumentException("Operator");
            }
            return result;
        }

        internal override bool Evaluate(Ionic.Zip.ZipEntry entry)
        {
            // Judged by uncompressed size, so a 10 KB entry stored as 2 KB counts as 10 KB.
            return _Evaluate(entry.UncompressedSize);
        }
    }
}
