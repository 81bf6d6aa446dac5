/*
 * Lists the arguments modes offered in a combo box, each paired with its Japanese display label,
 * and passes None to the base helper ahead of that list. KeyCommandsView applies this helper to
 * its arguments combo box and uses it to turn a mode into the label shown in list rows.
 */
using O2Lib.Components;

namespace O2Handler.Wpf.Common
{
    class ComboBoxHelper_ArgumentsModes :
        ComboBoxHelper<ComboBoxHelper_ArgumentsModes, ArgumentsModes>
    {
        public ComboBoxHelper_ArgumentsModes()
            : base(ArgumentsModes.None, new []
                {
                    new ItemDef(ArgumentsModes.None, "なし"),
                    new ItemDef(ArgumentsModes.HitList, "全ての検索結果"),
                    new ItemDef(ArgumentsModes.PerfectHitList, "部分検索結果"),
                    new ItemDef(ArgumentsModes.Targets, "検索対象"),
                    new ItemDef(ArgumentsModes.TargetsWithAll, "検索対象とキーワード"),
                    new ItemDef(ArgumentsModes.TargetsWithPerfect, "検索対象と部分検索結果"),
                    new ItemDef(ArgumentsModes.AllKeywords, "全てのキーワード"),
                    new ItemDef(ArgumentsModes.Keywords, "部分キーワード"),
                    new ItemDef(ArgumentsModes.SelectedKeywordIfNotExistsPerfectHitList, "選択中のキーワード、又は部分検索結果"),
                    new ItemDef(ArgumentsModes.FirstKeywordWithOthers, "最初の検索結果と残りのキーワード"),
                    new ItemDef(ArgumentsModes.Begin, "コマンドライン状態"),
                })
        {
        }
    }
}
