/*
 * Keeps a command-line keyword as a chain of T parts separated by operator characters, and keeps
 * the whole string, the caret and the active part in step with that chain. SetKeyword diffs the
 * new string against the stored one, using the old selection to place the change, then removes the
 * old middle and inserts the new one, merging or splitting parts at operators. The caret is stored
 * as part-and-offset pairs and converted back on read. A counter scope held during edits keeps
 * part events and nested calls from interfering, and Init must run before keyword or caret calls.
 */
namespace O2Lib.Components
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;

	using FrozenLib;
	using FrozenLib.Collections;

	/// <summary>
	/// 演算子1つで列挙された<see cref="CmdLine"/>を管理するコマンドラインです。
	/// </summary>
	/// <typeparam name="T">具体型。</typeparam>
	/// <remarks>
	/// <p>
	/// このクラスは<see cref="IDisposable"/>を実装しています。<see cref="Dispose"/>メソッドを呼び出すと、
	/// <see cref="Keyword"/>が空になり、
	/// <see cref="Parts"/>の内容は全て<see cref="CmdLine.Dispose"/>されます。
	/// Dispose処理が完了するまではスレッドをブロックします。
	/// </p>
	/// <p>
	/// キーワードを設定するには、<see cref="SetKeyword"/>メソッドを利用します。
	/// このメソッドで設定した際に配置符号を含めることが出来ます。
	/// 選択範囲とキャレットの位置の設定も同時に行います。
	/// </p>
	/// <p>
	/// 選択範囲は環境によっては描画されないかもしれません。
	/// しかしこのオブジェクト内部のキャレット位置の管理に反映されるので、
	/// キャレットには影響を与えない編集を行った場合など、
	/// 内部のキャレット位置とウィンドウのキャレット位置にズレが発生し易くなります。
	/// 上記の型パラメータに指定するクラスは、リストボックス等以外では特に動作させる必要はないと考えます。
	/// </p>
	/// <p>
	/// <see cref="Parts"/>を直接操作しないよう注意して下さい。
	/// キーワードやキャレット位置に食い違いが出る場合があります。
	/// </p>
	/// </remarks>
	public abstract class OpCmdLine<T> : IUITab, IDisposable where T : CmdLine
	{
		/// <summary>
		/// Pairs a part with the operator character in front of it; the first part's Op is '\0', so
		/// n parts carry n-1 real operators.
		/// </summary>
		private class PartSet
		{
			public readonly T CmdLinePart;
			public char Op;

			public PartSet(T cmdLinePart)
			{
				this.CmdLinePart = cmdLinePart;
			}
		}

		/// <summary>
		/// Nonzero while SetKeyword edits parts or while a part change is relayed; part events,
		/// caret sets and nested SetKeyword calls check it.
		/// </summary>
		private CounterScope setKeywordScope = new CounterScope();
		private char[] opList;
		/// <summary>
		/// The ordered parts with their operators; every structural edit in this class goes through
		/// this list.
		/// </summary>
		private readonly NotifyList<PartSet> sets = new NotifyList<PartSet>();
		private readonly INotifyList<T> parts;
		private string keyword = string.Empty;
		private int activePartIndex;
		private bool isActive;
		private CmdLineConfig config = CmdLineConfig.Zero;
		/// <summary>
		/// Selection begin, selection end and caret are kept as (part index, offset in part) pairs
		/// rather than absolute positions, and ToPosition turns them back into positions.
		/// </summary>
		private ValuePair<int, int> caretBegin = new ValuePair<int, int>(0, 0);
		private ValuePair<int, int> caretEnd = new ValuePair<int, int>(0, 0);
		private ValuePair<int, int> caretPosition = new ValuePair<int, int>(0, 0);

		/// <summary>
		/// Builds the part that follows prev after operator op; Init passes default(T) and '\0' for
		/// the first part.
		/// </summary>
		protected abstract T NewPart(T prev, char op);

		public OpCmdLine()
		{
			// Parts projects each entry of sets to its CmdLinePart; the handlers hooked here wire
			// activity, config and query forwarding for parts added to sets, including the first
			// one added by Init.
			this.parts = this.sets.NotifySelect((i) => i.CmdLinePart);
			this.parts.ItemsInserted += new RangeEventHandler(parts_ItemsInserted);
			this.parts.ItemsRemove += new RangeEventHandler(parts_ItemsRemove);
		}

		/// <summary>
		/// Derived classes call this to create the first part and fix the operator set; keyword and
		/// caret methods index into the parts and opList, so they need it to have run.
		/// </summary>
		protected void Init(char[] opList)
		{
			if (opList == null) {
				throw new ArgumentNullException("opList");
			}

			this.sets.Add(CreatePartSet(default(T), '\0'));
			this.opList = opList;
			this.activePartIndex = 0;
		}

		/// <summary>
		/// 破棄処理を実行します。
		/// </summary>
		public void Dispose()
		{
			foreach (T i in parts) {
				i.Dispose();
			}
			this.sets.Clear();
			this.keyword = string.Empty;
		}

		/// <summary>
		/// 全てのコンテキストからキーワードを取得したり、
		/// 全体をキーワードで置き換えたりします。
		/// 配置符号で文字列が分解されます。
		/// </summary>
		[NotifyProperty]
		public string Keyword
		{
			get { return this.keyword; }
		}

		/// <summary>
		/// キーワードを設定します。
		/// キーワードが部分的に置き換わるならば、配置符号がそのまま適用されます。
		/// 状態が違っていれば、編集時の挙動に不具合が出ます。
		/// </summary>
		/// <param name="keyword">設定するキーワードです。</param>
		/// <param name="caret">キャレット位置情報です。
		/// <see cref="Caret.Selection"/>の長さは<paramref name="keyword"/>の長さまでに制限されます。</param>
		public void SetKeyword(string keyword, Caret caret)
		{
			SetKeyword(keyword, caret, false);
		}

		public void SetKeyword(string keyword, Caret caret, bool useInputFix)
		{
			if (keyword == null) {
				throw new ArgumentNullException("keyword");
			}
			if (!caret.Selection.IsValid(keyword.Length)) {
				throw new ArgumentOutOfRangeException("caret");
			}

			// The scope is already open when a KeywordChanged handler calls back in; repeating the
			// current keyword is then taken as a no-op.
			if (this.setKeywordScope.Value != 0) {
				//入れ子状態は保守できない
				if (this.keyword != keyword) {
					throw new InvalidOperationException();
				}
				return;
			}

			if (this.keyword == keyword) {
				//何も起こらない
				this.Caret = caret;
				return;
			}

			// Holding the scope makes CmdLinePart_KeywordChanged ignore each intermediate part
			// edit below, so KeywordChanged is raised once at the end.
			using (this.setKeywordScope.Begin()) {
				var commonRange = GetCommonRange(keyword);
				var newKeyword = keyword.Substring(
					commonRange.First, keyword.Length - (commonRange.First + commonRange.Second));
				bool opInserted = false;
				// A single operator typed with no selection and the caret right after it is
				// inserted just before the old keyword's common suffix, keeping the old characters
				// the diff marks as replaced.
				if (newKeyword.Length == 1 && IsOp(newKeyword[0])) {
					int pos = commonRange.First + 1;
					if (caret.Selection.Length == 0 && caret.Position == pos) {
						//キャレット位置の符号挿入を行っているので、欠番部分の置き換え処理は行わない。
						var position = this.keyword.Length - commonRange.Second;
						// Example: old "abc" with caret 2 and new "a/c" with caret 2 give prefix 1
						// and suffix 1; position is 3 - 1 = 2, so "/" goes after "b", giving
						// "ab/c" with caret 3.
						InsertKeyword(position, newKeyword);
						caret = new Caret(position + 1);
						// The result can differ from the requested string, as in the example
						// above, so the stored keyword is rebuilt from the parts.
						keyword = GetKeywordFromParts();
						opInserted = true;
					}
				}

				if (!opInserted) {
					// Otherwise the old middle is cut out and the new one split back in; for
					// "ab/cd" to "ab+cd" with the caret not right after the '+', removing "/"
					// merges the parts into "abcd" and inserting "+" splits it into "ab" and "cd"
					// again.
					RemoveKeyword(IntRange.FromBeginEnd(
						commonRange.First, this.keyword.Length - commonRange.Second)
					);
					InsertKeyword(commonRange.First, newKeyword);
				}

				this.keyword = keyword;
				// The caret is mapped only after the parts are final, since ToPositionPair reads
				// the current part lengths.
				SetCaretMember(caret);

				if (this.KeywordChanged != null) {
					this.KeywordChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Text without operators is spliced into one part; otherwise the part at index keeps its
		/// head plus the first piece, new parts follow for the other pieces, and the last new part
		/// takes the old tail.
		/// </summary>
		private void InsertKeyword(int index, string keyword)
		{
			if (keyword.Length == 0) {
				return;
			}

			//配置符号で分解する。
			var splited = SplitByOp(keyword);

			//パス置き換え
			var pos = ToPositionPair(index);
			if (splited.Length == 1) {
				//単純置き換えですむ
				var part = this.parts[pos.First];
				var partKeyword = part.Keyword;
				this.parts[pos.First].Keyword =
					partKeyword.Substring(0, pos.Second)
					+ splited[0].First
					+ partKeyword.Substring(pos.Second);
			} else {
				var partInsert = this.parts[pos.First];
				var partKeywordInsert = partInsert.Keyword;
				// For "ab" with "/" inserted at 1 the pieces are "" and "", so "ab" becomes "a"
				// and the new part gets "b".
				splited[splited.Length - 1].First =
					splited[splited.Length - 1].First + partKeywordInsert.Substring(pos.Second);
				partInsert.Keyword =
					partKeywordInsert.Substring(0, pos.Second) + splited[0].First;

				var toInsert = new PartSet[splited.Length - 1];
				for (var i = 0; i < toInsert.Length; i++) {
					toInsert[i] = CreatePartSet(partInsert, splited[i + 1].Second);
					partInsert = toInsert[i].CmdLinePart;
					partInsert.Keyword = splited[i + 1].First;
				}

				// Parts inserted before the active one push its index right, e.g. active 2 with
				// two parts inserted after part 0 becomes 4; the field is set directly because the
				// active part itself is unchanged.
				if (this.activePartIndex > pos.First) {
					this.activePartIndex = this.activePartIndex + toInsert.Length;
				}

				this.sets.InsertRange(pos.First + 1, toInsert);
			}
		}

		/// <summary>
		/// Removes the text between two absolute positions; across parts, the start part keeps its
		/// head plus the end part's tail and the parts in between are dropped with their operators.
		/// Example: "ab/cd+ef" with range 1 to 4 maps to (0,1) and (1,1), leaving "ad+ef".
		/// </summary>
		private void RemoveKeyword(IntRange range)
		{
			var begin = ToPositionPair(range.Index);
			var end = ToPositionPair(range.End);
			var startPart = this.parts[begin.First];
			var startPartKeyword = startPart.Keyword;

			if (begin.First == end.First) {
				//同一インデックス内での置き換え
				startPart.Keyword =
					startPartKeyword.Substring(0, begin.Second)
					+ startPartKeyword.Substring(end.Second);
				return;
			}

			var prefix = this.parts[begin.First].Keyword.Substring(0, begin.Second);
			var suffix = this.parts[end.First].Keyword.Substring(end.Second);
			startPart.Keyword = prefix + suffix;

			// If the active part is merged into the start part, the active index moves there
			// before the parts are removed, so ActivePart never points past the shortened list;
			// an active part after the removed span keeps its place by moving left with it.
			if (begin.First < activePartIndex && activePartIndex <= end.First) {
				ActivePartIndex = begin.First;
			} else if (end.First < activePartIndex) {
				this.activePartIndex = this.activePartIndex - (end.First - begin.First);
			}

			//範囲削除
			for (int i = begin.First + 1; i <= end.First; i++) {
				this.parts[i].Dispose();
			}
			this.sets.RemoveRange(begin.First + 1, end.First - begin.First);
		}

		/// <summary>
		/// Returns each piece with the operator that preceded it; "a/b+c" with operators '/' and
		/// '+' gives ("a",'\0'), ("b",'/'), ("c",'+').
		/// </summary>
		private ValuePair<string, char>[] SplitByOp(string input)
		{
			string[] tokens;
			// String.Split with an empty separator array splits on white space, so with no
			// operators the whole input stays one piece.
			if (opList.Length == 0) {
				tokens = new string[] { input };
			} else {
				tokens = input.Split(opList);
			}

			int pos = 0;
			var ret = new ValuePair<string, char>[tokens.Length];
			ret[0].Second = '\0';
			for (int i = 0; i < tokens.Length - 1; i++) {
				pos += tokens[i].Length;
				ret[i].First = tokens[i];
				// Split drops the separators, so the operator is read back from input at the index
				// just past the token.
				ret[i + 1].Second = input[pos];
				pos++;
			}
			ret[tokens.Length - 1].First = tokens[tokens.Length - 1];
			return ret;
		}

		private bool IsOp(char value)
		{
			return Array.IndexOf(opList, value) != -1;
		}

		/// <summary>
		/// Counts the characters shared at the start and end, first only up to the old selection
		/// start and from the old selection end, then as far as the text allows without overlap, so
		/// the caret decides where a repeated character was typed. Old "aa", new "aaa": caret 0
		/// gives (0,2), caret 2 gives (2,0).
		/// </summary>
		private ValuePair<int, int> GetCommonRange(string keywordNew)
		{
			int commonBeginIndex = 0;
			int commonEndIndex = 0;

			int shorterLength = Math.Min(this.keyword.Length, keywordNew.Length);

			//共通文字列の長さ
			int oldSelectBeginPos = ToPosition(this.caretBegin);
			int oldSelectEndPos = ToPosition(this.caretEnd);
			int lengthMin = Math.Min(shorterLength, oldSelectBeginPos);
			#region 選択範囲の開始を境に左側で発見していない新旧のキーワードの共通部分を最大限
			for (; commonBeginIndex < lengthMin; commonBeginIndex++) {
				if (this.keyword[commonBeginIndex] != keywordNew[commonBeginIndex]) {
					break;
				}
			}

			#endregion

			lengthMin = Math.Min(shorterLength - commonBeginIndex,
				this.keyword.Length - oldSelectEndPos);
			#region 選択範囲の終りを境に右側で発見していない新旧のキーワードの共通部分を最大限
			for (; commonEndIndex < lengthMin; commonEndIndex++) {
				if (this.keyword[this.keyword.Length - commonEndIndex - 1] != keywordNew[keywordNew.Length - commonEndIndex - 1]) {
					break;
				}
			}

			#endregion

			lengthMin = shorterLength - commonEndIndex;
			#region 左側
			for (; commonBeginIndex < lengthMin; commonBeginIndex++) {
				if (this.keyword[commonBeginIndex] != keywordNew[commonBeginIndex]) {
					break;
				}
			}
			#endregion
			lengthMin = shorterLength - commonBeginIndex;
			#region 右側
			for (; commonEndIndex < lengthMin; commonEndIndex++) {
				if (this.keyword[this.keyword.Length - commonEndIndex - 1] != keywordNew[keywordNew.Length - commonEndIndex - 1]) {
					break;
				}
			}
			#endregion

			return new ValuePair<int, int>(commonBeginIndex, commonEndIndex);
		}

		/// <summary>
		/// キーワードが変更された時に発生します。
		/// </summary>
		public event EventHandler KeywordChanged;

		/// <summary>
		/// 指定したパートに相当するキーワード部分のコマンドライン全体中の範囲を取得します。
		/// </summary>
		/// <param name="part"></param>
		/// <returns></returns>
		public IntRange GetKeywordRange(int part)
		{
			if (part < 0 || this.parts.Count <= part) {
				throw new ArgumentOutOfRangeException("part");
			}
			// For parts "ab" and "cd", part 1 starts at 3 (two characters plus the operator), so
			// the range is (3, 2).
			var index = ToPosition(new ValuePair<int, int>(part, 0));
			var cmdLinePart = this.parts[part];
			return new IntRange(index, cmdLinePart.Keyword.Length);
		}

		/// <summary>
		/// キャレットを取得したり、キーワードやキャレットを移動したりします。
		/// </summary>
		/// <remarks>
		/// 環境によってはキャレットは全く動かないかもしれません。
		/// しかしこのオブジェクト内部のキャレット位置の管理に反映されるので、
		/// キャレットには影響を与えない編集を行った場合など、
		/// 内部のキャレット位置とウィンドウのキャレット位置にズレが発生し易くなります。
		/// 上記の型パラメータに指定するクラスは、リストボックス等以外では特に動作させる必要はないと考えます。
		/// </remarks>
		[NotifyProperty]
		public Caret Caret
		{
			get
			{
				return new Caret(
					IntRange.FromBeginEnd(
						ToPosition(this.caretBegin), ToPosition(this.caretEnd)),
						ToPosition(this.caretPosition));
			}
			set
			{
				if (this.Caret == value) {
					return;
				}

				if (!value.Selection.IsValid(this.Keyword.Length)) {
					throw new ArgumentOutOfRangeException("value");
				}

				if (this.setKeywordScope.Value != 0) {
					//入れ子状態はSetKeywordに移譲する。
					return;
				}

				// When the keyword changes, SetKeyword sets the caret through SetCaretMember
				// directly, so CaretChanged is raised only from this setter.
				SetCaretMember(value);

				if (this.CaretChanged != null) {
					this.CaretChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// <see cref="Caret"/>が移動した時に発生します。
		/// </summary>
		public event EventHandler CaretChanged;

		/// <summary>
		/// キャレットの存在する任意関数を取得します。
		/// </summary>
		[NotifyProperty]
		public T ActivePart
		{
			get { return parts[activePartIndex]; }
		}

		/// <summary>
		/// キャレットの存在する任意関数のインデックス番号を設定したり取得したりします。
		/// </summary>
		public int ActivePartIndex
		{
			get { return activePartIndex; }
			private set
			{
				//短絡評価
				if (activePartIndex == value) {
					return;
				}

				// The old part is read before the index changes, so the old index must still be
				// valid; RemoveKeyword calls this before dropping parts.
				var oldActivePart = this.ActivePart;
				activePartIndex = value;

				//アクティブ状態を動かす
				if (isActive) {
					if (oldActivePart != null) {
						oldActivePart.Activity = CmdLineActivity.ActiveOnlySelection;
					}
					if (this.ActivePart != null) {
						this.ActivePart.Activity = CmdLineActivity.Active;
					}
				}

				if (this.ActivePartChanged != null) {
					this.ActivePartChanged(this, new ValueChangedEventArgs<T>(oldActivePart, this.ActivePart));
				}
			}
		}

		/// <summary>
		/// <see cref="ActivePart"/>が変更された時に発生します。
		/// </summary>
		public event ValueChangedEventHandler<T> ActivePartChanged;

		/// <summary>
		/// 各関数を取得します。
		/// </summary>
		public INotifyList<T> Parts
		{
			get { return this.parts; }
		}

		/// <summary>
		/// 指定したインデックスの配置符号を取得します。
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/>が無効。</exception>
		public char GetOp(int index)
		{
			// n parts have n-1 operators, so index runs from 0 to Count-2 and maps to the operator
			// in front of part index+1.
			if (index < 0 || this.sets.Count - 1 <= index) {
				throw new ArgumentOutOfRangeException("index");
			}

			return this.sets[index + 1].Op;
		}

		/// <summary>
		/// アクティブ状態であるか否かを取得したり設定したりします。
		/// </summary>
		/// <remarks>
		/// 設定する際に<see cref="ActivePartIndex"/>が参照される。
		/// </remarks>
		public bool IsActive
		{
			get { return this.isActive; }
			set
			{
				// Turning on makes the part at ActivePartIndex Active and the rest
				// ActiveOnlySelection; turning off makes all of them Inactive.
				if (this.isActive != value) {
					this.isActive = value;
					for (int i = 0; i < this.parts.Count; i++) {
						if (!this.isActive) {
							this.parts[i].Activity = CmdLineActivity.Inactive;
						} else if (this.activePartIndex == i) {
							this.parts[i].Activity = CmdLineActivity.Active;
						} else {
							this.parts[i].Activity = CmdLineActivity.ActiveOnlySelection;
						}
					}
				}
			}
		}

		/// <summary>
		/// 全ての<see cref="CmdLine"/>の<see cref="CmdLine.Config"/>に
		/// 一括して設定する値です。
		/// </summary>
		public CmdLineConfig Config
		{
			get { return this.config; }
			set
			{
				if (value == null) {
					throw new ArgumentNullException("value");
				}

				this.config = value;
				foreach (T i in parts) {
					i.Config = value;
				}
			}
		}

		/// <summary>
		/// <see cref="CmdLine.SelectedItemsQueried"/>を外に伝えます。
		/// </summary>
		public event ValueEventHandler<CmdLine> SelectedItemsQueried;

		/// <summary>
		/// <see cref="CmdLine.Keyword"/>とキーワード分解符号からキーワードを取得します。
		/// </summary>
		/// <remarks>
		/// このメソッドはプロパティ<see cref="Keyword"/>の計算プロセスとして利用されるので、
		/// 外部から参照しても<see cref="Keyword"/>プロパティの値が返されます。
		/// </remarks>
		public string GetKeywordFromParts()
		{
			var sb = new StringBuilder();
			for (int i = 0; i < this.sets.Count; i++) {
				if (i != 0) {
					sb.Append(GetOp(i - 1));
				}
				sb.Append(this.sets[i].CmdLinePart.Keyword);
			}
			return sb.ToString();
		}

		private PartSet CreatePartSet(T prev, char op)
		{
			var ret = new PartSet(this.NewPart(prev, op));
			ret.Op = op;
			ret.CmdLinePart.KeywordChanged += new EventHandler(CmdLinePart_KeywordChanged);
			return ret;
		}

		/// <summary>
		/// <see cref="Keyword"/>の<paramref name="position"/>番目の文字を含むパートのインデックスと、
		/// そのパートのローカル位置のペアに変換します。
		/// </summary>
		private ValuePair<int, int> ToPositionPair(int position)
		{
			if (position < 0) {
				throw new ArgumentNullException("position");
			}

			// Each operator takes one character, hence the +1; a position on an operator boundary
			// belongs to the left part: for "ab" and "c", 2 gives (0,2) and 3 gives (1,0).
			for (int i = 0; i < parts.Count; i++) {
				var keywordLength = parts[i].Keyword.Length;
				if (position <= keywordLength) {
					return new ValuePair<int, int>(i, position);
				} else {
					position -= keywordLength + 1;
				}
			}

			throw new ArgumentOutOfRangeException("position");
		}

		private bool IsValidPositionPair(ValuePair<int, int> pair)
		{
			return 0 <= pair.First && pair.First < this.sets.Count && 0 <= pair.Second;
		}

		/// <summary>
		/// パートのインデックスとパートのローカル位置のペアを<see cref="Keyword"/>のローカル位置に変換します。
		/// </summary>
		private int ToPosition(ValuePair<int, int> pair)
		{
			if (pair.First < 0) {
				throw new ArgumentOutOfRangeException("pair");
			}

			int buffer = 0;
			for (int i = 0; i < this.sets.Count; i++) {
				if (pair.First == i) {
					// The offset is clamped to the part length, so a pair left over after a part
					// shrinks still maps inside it; (1,5) over "ab" and "c" gives 3 + 1 = 4.
					return buffer + Math.Min(parts[i].Keyword.Length, pair.Second);
				}
				buffer += parts[i].Keyword.Length + 1;
			}

			throw new ArgumentOutOfRangeException("pair");
		}

		private void SetCaretMember(Caret caret)
		{
			this.caretBegin = this.ToPositionPair(caret.Selection.Index);
			this.caretEnd = this.ToPositionPair(caret.Selection.End);
			this.caretPosition = this.ToPositionPair(caret.Position);
			this.ActivePartIndex = this.caretPosition.First;
		}

		private void CmdLinePart_KeywordChanged(object sender, EventArgs e)
		{
			if (this.setKeywordScope.Value != 0) {
				return;
			}

			// A part edited outside SetKeyword rebuilds the stored keyword; the stored caret pairs
			// are left as they are.
			var computedKeyword = this.GetKeywordFromParts();
			if (this.keyword == computedKeyword) {
				//短絡評価
				return;
			}

			this.keyword = computedKeyword;

			// The event runs inside the scope, so a handler may only re-set the same keyword and
			// its caret sets are ignored.
			using (this.setKeywordScope.Begin()) {
				if (this.KeywordChanged != null) {
					this.KeywordChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// <see cref="Parts"/>の要素が挿入された時に処理を行います。
		/// <see cref="RangeEventArgs"/>の<see cref="RangeEventArgs.Length"/>や、このメソッドの実行以後の
		/// <see cref="Parts"/>の要素数からして矛盾があった場合の挙動は未定義です。
		/// </summary>
		private void parts_ItemsInserted(object sender, RangeEventArgs args)
		{
			// New parts never start as Active; the ActivePartIndex setter promotes a part when the
			// caret moves onto it.
			CmdLineActivity activity;
			if (isActive) {
				activity = CmdLineActivity.ActiveOnlySelection;
			} else {
				activity = CmdLineActivity.Inactive;
			}

			for (int i = 0; i < args.Length; i++) {
				this.parts[args.Index + i].Activity = activity;
				this.parts[args.Index + i].Config = this.config;
				this.parts[args.Index + i].SelectedItemsQueried += new EventHandler(part_SelectedItemsQueried);
			}
		}

		/// <summary>
		/// <see cref="Parts"/>の要素が削除された時に処理を行います。
		/// <see cref="RangeEventArgs"/>の<see cref="RangeEventArgs.Index"/>や<see cref="RangeEventArgs.Length"/>や、
		/// このメソッドの実行以後の<see cref="Parts"/>の要素数からして矛盾があった場合の挙動は未定義です。
		/// </summary>
		private void parts_ItemsRemove(object sender, RangeEventArgs args)
		{
			for (int i = 0; i < args.Length; i++) {
				// The handler reads the parts in the given range, so it relies on running before
				// they leave the list.
				this.parts[args.Index + i].SelectedItemsQueried -= new EventHandler(part_SelectedItemsQueried);
			}
		}

		/// <summary>
		/// <see cref="SelectedItemsQueried"/>の処理を行います。
		/// </summary>
		private void part_SelectedItemsQueried(object sender, EventArgs e)
		{
			if (this.SelectedItemsQueried != null) {
				this.SelectedItemsQueried(this, new ValueEventArgs<CmdLine>((CmdLine)sender));
			}
		}
	}
}
