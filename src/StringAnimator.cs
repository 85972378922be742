/*
 * Types queued text into a fixed number of display lines, a few characters at a time. AddString
 * splits input into lines on a string queue. When the character queue is empty, Update moves the
 * next line into it through MoveCursorNextLine, which first advances or scrolls the view with
 * CRLF. Update then pulls characters through SyncNext at a pace kept in mWaitSec, and percent
 * codes in the text can show runs at once or literal characters. Serialize and Deserialize carry
 * the view and both queues as JSON.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// シンプルな文字列表示.
/// Play時はアニメーションしながら表示.
/// </summary>
internal class StringAnimator
{
	public enum Control
	{
		None,
		NOP,		// 次の文字列を動かさない
		Immidiate,	// 即時表示
		WaitZero,	// 送りの待ち0
		WaitSmall,	// 短い送り待ち
		WaitLarge,	// 長い送り待ち
	};
	/// <summary>
	/// Seconds left before the next character; Update subtracts the tick and shows one character
	/// for each mMaxWaitSec the value has dropped below zero.
	/// </summary>
	private float				mWaitSec;
	private string[]			mViewString;
	/// <summary>
	/// Index of the line being typed into; it rises to the last slot, after which CRLF scrolls the
	/// lines instead.
	/// </summary>
	private int					mViewStringLast;
	private float				mMaxWaitSec = 0.06f;
	private Queue<char> 		mCharQueue = new Queue<char>();
	private Queue<string> 		mStringQueue = new Queue<string>();
	
	public StringAnimator(int view_size){
		Setup(view_size);
	}

	public void Setup(int view_size){
		mViewStringLast = 0;
		mViewString = new string[view_size];
		mStringQueue = new Queue<string>();
		mCharQueue = new Queue<char>();
	}
	
	public string GetView(){
		string view = mViewString[0];
		for(int i = 1; i <= mViewStringLast; i++){
			view += "\n" + mViewString[i];
		}
		return view;
	}
	
	public void AddString(string str){
		// A literal backslash-n in the text becomes a real newline, so both forms split lines;
		// empty pieces from blank lines or doubled breaks are dropped.
		str = str.Replace(@"\n", "\n");
		string[] str_array = str.Split(new char[]{'\n'}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach(string one in str_array){
			mStringQueue.Enqueue(one);
		}
	}

	/// <summary>
	/// 末尾に追加して即時表示させる.	
	/// </summary>
	public void AddStringImmidiate(string str){
		AddString(str);
		// Drains every queued line and character at once; a tick of one second always exceeds
		// mMaxWaitSec, so each pass types at least one character.
		while(mStringQueue.Count != 0 || mCharQueue.Count != 0){
			Update(1.0f);
		}
	}
	
	private void CRLF(){
		if(string.IsNullOrEmpty(mViewString[mViewStringLast])){
			return;
		}
		if(mViewStringLast < (mViewString.Length-1)){
			mViewStringLast++;
		}else{
			for(int i = 1; i < mViewString.Length; i++){
				mViewString[i-1] = mViewString[i];
			}
		}
		mViewString[mViewString.Length-1] = string.Empty;
	}
	
	public bool IsExec(){
		if(mCharQueue.Count == 0 && mWaitSec <= 0 && mStringQueue.Count == 0){
			return false;
		}
		return true;
	}
	
	public void ClearString(){
		mViewStringLast = 0;
		for(int i = 0; i < mViewString.Length; i++){
			mViewString[i] = string.Empty;
		}
		mStringQueue.Clear();
		mCharQueue.Clear();
	}
	
	/// <summary>
	/// True once every queued line has moved to the character queue, even if the current line is
	/// still typing.
	/// </summary>
	public bool IsEndNextLine(){
		return mStringQueue.Count == 0;
	}
	
	public void MoveCursorNextLine(){
		if(mStringQueue.Count > 0){
			CRLF();
			
			string str = mStringQueue.Dequeue();
			foreach(char ch in str){
				mCharQueue.Enqueue(ch);
			}
		}
	}
	
	/// <summary>
	/// Takes characters up to, not including, the next '%', so a following code is still read by
	/// SyncNext; queue "ab%wc" yields "ab" and leaves "%wc".
	/// </summary>
	private string GetImmidiateString(){
		string immidiate = string.Empty;
		while(mCharQueue.Count > 0){
			if(mCharQueue.Peek() == '%'){
				return immidiate;
			}
			var ch = mCharQueue.Dequeue();
			immidiate += ch.ToString();
		}
		return immidiate;
	}
	
	public Control SyncNext(){
		if(mCharQueue.Count > 0){
			var ch = mCharQueue.Dequeue();
			// '%' starts a two-character control code; a '%' or a code at the very end of a line
			// shows nothing.
			if(ch == '%'){			
				if(mCharQueue.Count == 0) return Control.None;
				ch = mCharQueue.Dequeue();
				switch(ch){
				// Any code other than i, w or W is handled like 'n': the next character is shown
				// as is, so "%n%" shows a percent sign.
				default:
				case 'n':
					if(mCharQueue.Count == 0) return Control.None;
					ch = mCharQueue.Dequeue();
					mViewString[mViewStringLast] += ch.ToString();
					return Control.None;
				case 'i':	// 即時
					mViewString[mViewStringLast] += GetImmidiateString();
					return Control.WaitZero;
				case 'w':
					return Control.WaitSmall;
				case 'W':
					return Control.WaitLarge;
				}
			}else{
				mViewString[mViewStringLast] += ch.ToString();
				return Control.None;
			}
		}
		return Control.None;
	}

	/// <summary>
	/// マウスボタンが押されているか.
	/// </summary>
	public bool IsMouseButtonDown(){
		return false;
	}
	
	public void Update(float tick, bool is_can_skip = false){
		if(mCharQueue.Count == 0){
			MoveCursorNextLine();
		}

		if(is_can_skip && IsMouseButtonDown()){
			mWaitSec = 0;
			while(mCharQueue.Count > 0){
				SyncNext();
			}
		}else{
			mWaitSec -= tick;
			if(mCharQueue.Count > 0){
				// For example, tick 0.15 from mWaitSec 0 gives -0.15; with a 0.06 step, three
				// characters show and mWaitSec ends at 0.03.
				while(mWaitSec < 0){
					mWaitSec += mMaxWaitSec;
					Control control = SyncNext();
					switch(control){
					default:
						break;
					// Setting mWaitSec to zero ends the loop, so nothing more is shown this tick
					// after an instant run.
					case Control.WaitZero:
						// スキップはマウスだけでは足らなかった時用.
						// パフォーマンス追及なら不要.
						mWaitSec = 0;
						break;
					case Control.WaitSmall:
						break;
					case Control.WaitLarge:
						break;
					}
				}
			}
		}
	}
	
	// A JSON string of the text, its quotes and backslashes escaped.
	private static string Quote(string str){
		return new JSONData(str ?? string.Empty).ToString();
	}

	/// <summary>
	/// Builds JSON by hand; each text is quoted and escaped, so Deserialize reads it back.
	/// </summary>
	public string Serialize(){
		string s = "{";
		// view.
		s += "\"view\":[";
		s += Quote(mViewString[0]);
		for(int i = 1; i < mViewString.Length; i++){
			s += "," + Quote(mViewString[i]);
		}
		s += "],";
		// viewLast.
		s += "\"viewLast\":" + mViewStringLast + ",";
		// charqueue.
		char[] charqueue = mCharQueue.ToArray();
		s += "\"charqueue\":[";
		if(charqueue.Length > 0){
			s += Quote(charqueue[0].ToString());
			for(int i = 1; i < charqueue.Length; i++){
				s += "," + Quote(charqueue[i].ToString());
			}
		}
		s += "],";
		// stringqueue.
		string[] stringqueue = mStringQueue.ToArray();
		s += "\"stringqueue\":[";
		if(stringqueue.Length > 0){
			s += Quote(stringqueue[0]);
			for(int i = 1; i < stringqueue.Length; i++){
				s += "," + Quote(stringqueue[i]);
			}
		}
		s += "]";
		//-------
		s += "}";
		return s;
	}
	
	/// <summary>
	/// Reads only when viewLast is present; view entries are copied by index, and queued items are
	/// appended to whatever the queues already hold.
	/// </summary>
	public void Deserialize(JSONNode node){
		if(node.ContainsKey("viewLast")){
			mViewStringLast = node["viewLast"].AsInt;
			// view.
			if(node.ContainsKey("view")){
				var view = node["view"].AsArray;
				for(int i = 0; i < view.Count; i++){
					mViewString[i] = (string)view[i];
				}
			}
			// charqueue.
			if(node.ContainsKey("charqueue")){
				var charqueue = node["charqueue"].AsArray;
				for(int i = 0; i < charqueue.Count; i++){
					string str = (string)charqueue[i];
					// Only the first character of each entry is used, matching the one-character
					// strings that Serialize writes.
					mCharQueue.Enqueue(str[0]);
				}
			}
			// stringqueue.
			if(node.ContainsKey("stringqueue")){
				var stringqueue = node["stringqueue"].AsArray;
				for(int i = 0; i < stringqueue.Count; i++){
					mStringQueue.Enqueue((string)stringqueue[i]);
				}
			}
		}
	}
	
	public void Deserialize(string str){
		if(!string.IsNullOrEmpty(str)){
			var node = JSONNode.Parse(str);
			Deserialize(node);
		}
	}
}
