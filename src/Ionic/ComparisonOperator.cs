/*
 * Names six comparison operators, each carrying its symbol text in a Description attribute.
 */
namespace Ionic
{
    internal enum ComparisonOperator
    {
        /// <summary>
        /// Here &gt;= begins with &gt;, so a symbol matcher must try longer forms first.
        /// </summary>
        [System.ComponentModel.Description(">")]
        GreaterThan,

        [System.ComponentModel.Description(">=")]
        GreaterThanOrEqualTo,

        [System.ComponentModel.Description("<")]
        LesserThan,

        [System.ComponentModel.Description("<=")]
        LesserThanOrEqualTo,

        [System.ComponentModel.Description("=")]
        EqualTo,

        [System.ComponentModel.Description("!=")]
        NotEqualTo,
    }
}
