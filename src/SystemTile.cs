/*
 * Builds a grid of letter tiles, fills it with overlapping dictionary words stacked in layers, and
 * turns the player's drag across tiles into word submissions that pop words and refill the grid.
 * On start it resolves the current language's word list, spawns one tile per cell and subscribes
 * to bus events. A ThemeShuffled event loads and filters a dictionary and then generates words
 * until no cell is empty. gridLetters holds the visible letter of each cell, gridWords every
 * placed word with its layer, and topWords the words whose letters are all visible. Each frame
 * OnSystemUpdate feeds mouse input into tilesSelected; on release OnLettersSelected checks the
 * word, pops or replaces words, and PopTiles animates before RefreshGrid copies letters onto the
 * tiles.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UniRx;
using System.Diagnostics;
using System.Linq;
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.IO;
using Debug = UnityEngine.Debug;


public class SystemTile : EcsSystem<Tile>
{

	/// <summary>
	/// Lowercased words within the length limits, used to accept a submitted selection and to pick
	/// replacement words.
	/// </summary>
	private string[] acceptableDictionary;
	/// <summary>
	/// Words the generator may place; with preFilterWords set it lacks every word that contains
	/// another acceptable word.
	/// </summary>
	private string[] generatorDictionary;

	/// <summary>
	/// Indexed [column, row]; each entry is the letter shown in that cell, and an empty symbol
	/// marks a cell no word covers yet.
	/// </summary>
	private Letter[,] gridLetters;
	private List<Tile> tilesSelected = new List<Tile>();

	private List<Word> gridWords = new List<Word>();
	/// <summary>
	/// Candidate cell paths for the word being generated, rebuilt by InitWord and grown one cell at
	/// a time by Expand.
	/// </summary>
	private List<Word> partialWords;
	/// <summary>
	/// Words whose every letter is the one currently visible in gridLetters; only these can be
	/// popped by an exact selection.
	/// </summary>
	private List<Word> topWords = new List<Word>();

	private int maxWordLength = 100;
	/// <summary>
	/// Null when no drag is in progress; otherwise the tile the pointer last added or returned to.
	/// </summary>
	private Tile lastTouched;

	public SystemTile ()
		: base ()
	{

	}

	/// <summary>
	/// The word list is resolved before the grid is built, but no letters exist until a
	/// ThemeShuffled event arrives.
	/// </summary>
	public override void OnSystemStart()
	{
		GetCurrentLangWordList ();
		InitGrid ();

		// Logs every grid word from the top layer down, then shows a random top word.
		au.bus.Receive<HintEvent>().Subscribe(evt => {
			var log = string.Empty;
			foreach(var w in gridWords.OrderByDescending(w => w.layer))
				log += "word: " + w.ToString() + " " + w.layer + "\n";

			ShowWords(evt.highlight);
			au.sound.PlaySound("hint");
			Debug.Log(log);
		});

		// Cancels a selection in progress and restores every tile's normal look.
		au.bus.Receive<PlayerOut>().Subscribe(evt => {
			if(au.game.isSelectingTiles){
				lastTouched = null;
				tilesSelected.Clear();
				foreach(var tile in entities.Select(ent => ent.GetComponent<Tile>())){
					tile.image.sprite = tile.sprite;
					tile.image.color = au.game.tileColor;
					tile.letterText.color = au.game.tileColorHighlighted;
				}
				au.bus.Publish(new SelectionEnded());
			}
		});

		// The order matters: dictionaries must be loaded before GenerateGrid draws from them, and
		// RefreshGrid copies the new letters onto the tiles.
		au.bus.Receive<ThemeShuffled>().Subscribe(evt => {
			LoadWordlist(evt.index);
			ResetTiles();
			GenerateGrid();
			RefreshGrid();
		});

		// Plays the first top word as if dragged; delays add 0.05 to 0.15 s per letter, so a
		// four-letter word adds tiles at 0 s and roughly 0.1, 0.2 and 0.3 s, then releases 0.4 s
		// after the last delay. Each timer checks isSelectingTiles, so a cancelled selection stops
		// the sequence.
		au.bus.Receive<CPUAction>().Subscribe(evt => {
			var delay = 0f;
			au.bus.Publish(new SelectionStarted());
			foreach(var letter in topWords.First().letters){
				var tile = entities.Select(ent => ent.GetComponent<Tile>()).ToList().Find(sq => sq.x == letter.x && sq.y == letter.y);
				Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ => {
					if(au.game.isSelectingTiles)
						AddTileToSelection(tile);
				});
				delay += UnityEngine.Random.Range(0.05f, 0.15f);
			}
			Observable.Timer(TimeSpan.FromSeconds(delay + 0.4f)).Subscribe(_ => {
				if(au.game.isSelectingTiles)
					TouchReleased();
			});
		});

		// The language buttons only re-resolve the word list; dictionaries are reloaded on the
		// next ThemeShuffled.
		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonEnglish")
			.Subscribe(evt => {
				GetCurrentLangWordList();
			});

		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonHungarian")
			.Subscribe(evt => {
				GetCurrentLangWordList();
			});

		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonGerman")
			.Subscribe(evt => {
				GetCurrentLangWordList();
			});
	}

	/// <summary>
	/// Find returns null when no list matches au.loc.currentLang; LoadWordlist checks for that
	/// before use.
	/// </summary>
	private void GetCurrentLangWordList()
	{
		au.game.currentLangWordList = au.game.langWordlists.Find(l => l.langName == au.loc.currentLang);
	}

	private void ResetTiles()
	{
		tilesSelected.Clear();
		foreach(var t in entities) {
			var tile = t.GetComponent<Tile>();
			tile.image.sprite = tile.sprite;
			tile.image.color = au.game.tileColor;
			tile.letterText.color = au.game.tileColorHighlighted;
			tile.transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// With maxCorners 0 every word is a straight line, so no word can be longer than the longer
	/// side, for example 5 for 5 rows and 4 columns; with turns allowed, a path that only moves
	/// right or down spans at most rows + columns - 1 cells, 8 in that case.
	/// </summary>
	private void LoadWordlist(int index = 0)
	{
		au.game.currentLangWordList = au.game.langWordlists.Find(l => l.langName == au.loc.currentLang);

		if(au.game.maxCorners == 0)
			maxWordLength = Mathf.Max(au.game.rows, au.game.columns);
		else
			maxWordLength = au.game.rows + au.game.columns - 1;

		// A missing list or an index past the end leaves the previously loaded dictionaries in
		// place.
		if(au.game.currentLangWordList == null || index >= au.game.currentLangWordList.lists.Count){
			Debug.Log("cant load wordlist");
			return;
		}

		Stopwatch sw = new Stopwatch();

		sw.Start();

		// A text file in persistentDataPath named after the asset takes precedence over the
		// built-in asset.
		var persWordlistPath = Application.persistentDataPath + "/" + au.game.currentLangWordList.lists[index].wordListAsset.name + ".txt";
		if(System.IO.File.Exists(persWordlistPath))
			acceptableDictionary = System.IO.File.ReadAllText(persWordlistPath).Split('\n');
		else
			acceptableDictionary = au.game.currentLangWordList.lists[index].wordListAsset.text.Split('\n');

		// Lowercasing keeps dictionary lookups consistent with grid symbols, which are all taken
		// from these same lists.
		acceptableDictionary = acceptableDictionary.Select(w => w.ToLower()).ToArray();

		acceptableDictionary = acceptableDictionary.Where(w => w.Length >= au.game.minWordLength && w.Length <= maxWordLength).ToArray();

		//dictionary prefilter
		if(au.game.preFilterWords){
			var preFilter = acceptableDictionary.ToList();

			var removedWords = string.Empty;
			if(au.game.minWordLength > 1){
				foreach(var longer in acceptableDictionary){
					foreach(var shorter in acceptableDictionary){
						if(shorter.Length >= au.game.minWordLength && longer.Length > shorter.Length && longer.Contains(shorter)){
							preFilter.Remove(longer);
							removedWords += longer + ", ";
							break;
						}
					}
				}
			}
			generatorDictionary = preFilter.ToArray();
			Debug.Log("REMOVED: " + removedWords);
		} else {
			generatorDictionary = acceptableDictionary;
		}

		sw.Stop();

		Debug.Log("time filter dictionary: " + sw.Elapsed.TotalSeconds);
		Debug.Log(acceptableDictionary.Length + " / " + generatorDictionary.Length);

		if(au.game.checkDictionaryErrors)
			AnalyzeDictionaries();
	}

	/// <summary>
	/// Warns for each length from 1 to the longest line where exactly one word has that length,
	/// since GenerateWord's fallback picks among words of one length and would then have a single
	/// choice. It reads the raw assets, so lines are neither lowercased nor length-filtered.
	/// </summary>
	private void AnalyzeDictionaries()
	{
		foreach(var ll in au.game.langWordlists)
		{
			foreach(var wl in ll.lists)
			{
				var dictLines = wl.wordListAsset.text.Split('\n');
				for(int i = 1; i <= dictLines.Select(w => w.Length).Max(); i++)
				{
					if(dictLines.Count(w => w.Length == i) == 1 && i <= maxWordLength) 
						Debug.LogWarning("ALERT! " + ll.langName + " - " + wl.locName + ":  " + i + " letters");
				}
			}
		}
	}

	/// <summary>
	/// Creates rows × columns tiles row by row at (col, -row) × tileDistance, then shifts them by
	/// half the grid's size so the grid is centred; with 4 columns and distance 100 the x offsets
	/// are -150, -50, 50 and 150.
	/// </summary>
	private void InitGrid()
	{
		var grid = GameObject.Find("Grid").transform;
		var starlayer = GameObject.Find("Star").transform;

		for(int row = 0; row < au.game.rows; row++)
		{
			for(int col = 0; col < au.game.columns; col++)
			{
				var tileEnt = au.game.tilePrefab.CreateEntity(new Vector2(col, -row) * au.game.tileDistance, Quaternion.identity);
				var realScale = grid.transform.localScale;

				// The grid's scale is set to one while the tile is parented and moved, then
				// restored, so placement is done with the grid unscaled.
				grid.transform.localScale = Vector3.one;

				tileEnt.transform.SetParent(grid);
				tileEnt.transform.Translate(grid.transform.position);
				tileEnt.transform.Translate(new Vector2(-au.game.tileDistance * (au.game.columns - 1) / 2, au.game.tileDistance * (au.game.rows - 1) / 2));

				grid.transform.localScale = realScale;

				var newEnt = tileEnt.GetComponent<Tile>();
				newEnt.x = col;
				newEnt.y = row;
				newEnt.startPos = tileEnt.transform.position;
				newEnt.image.color = au.game.tileColor;
				newEnt.letterText.color = au.game.tileColorHighlighted;
				// The placeholder stays until RefreshGrid writes generated letters.
				newEnt.letterText.text = "*";
			}
		}

		// Moves the star layer to the end of its parent's children so it comes after the new
		// tiles.
		starlayer.SetAsLastSibling();
	}

	/// <summary>
	/// Picks one top word at random, flashing it when highlight is set and bouncing it otherwise.
	/// </summary>
	private void ShowWords(bool highlight = false)
	{
		Debug.Log("top: " + topWords.Count + " / all: " + gridWords.Count + " toplayer: " + GetTopWordLayer() + " bottom: " + GetBottomWordLayer());
		if(topWords.Count == 0)
			return;
		if(highlight)
			HighlightTiles(topWords[UnityEngine.Random.Range(0, topWords.Count)].letters);
		else
			HintTiles(topWords[UnityEngine.Random.Range(0, topWords.Count)].letters);
	}
		
	/// <summary>
	/// Resets the grid to empty letters, places insertWord through cell (0,0) if set, then keeps
	/// generating words through random empty cells. Every generated word fills at least its
	/// starting cell, so the loop ends once all cells are filled.
	/// </summary>
	private void GenerateGrid()
	{
		gridLetters = new Letter[au.game.columns, au.game.rows];
		gridWords.Clear();
		topWords.Clear();
		for(int row = 0; row < au.game.rows; row++)
			for(int col = 0; col < au.game.columns; col++)
				gridLetters[col, row] = new Letter(col, row, string.Empty);
		
		if(!string.IsNullOrEmpty(au.game.insertWord))
			GenerateWord(0, 0, au.game.insertWord);
		
		int genCount = 0;

		Letter emptyLetter;

		while((emptyLetter = GetRandomEmptyLetter()) != null){
			GenerateWord(emptyLetter.x, emptyLetter.y);
			genCount++;
		}
		
		Debug.Log("generated: " + genCount + " / top: " + topWords.Count);
	}

	/// <summary>
	/// Builds one word path through cell (x, y) and places a dictionary word along it, under every
	/// existing word.
	/// </summary>
	private Word GenerateWord(int x, int y, string wordString = "")
	{
		string generatedWordString;
		if(!string.IsNullOrEmpty(wordString))
			generatedWordString = wordString;
		else {
			generatedWordString = generatorDictionary[UnityEngine.Random.Range(0, generatorDictionary.Length)];

			// Redraws duplicates only while the dictionary has more entries than the grid has
			// words.
			if(generatorDictionary.Count() > gridWords.Count){
				while(gridWords.Select(gw => gw.ToString()).Contains(generatedWordString))
					generatedWordString = generatorDictionary[UnityEngine.Random.Range(0, generatorDictionary.Length)];
			}
		}
			
		// InitWord makes two-letter paths and each expansion adds one cell, so Length - 2 steps
		// reach the word's length; a five-letter word needs three. Expansion stops early when no
		// path can grow.
		InitWord(x, y);
		for(int i = 0; i < generatedWordString.Length - 2; i++){
			if(!ExpandCoords())
				break;
		}

		var generatedWord = partialWords[UnityEngine.Random.Range(0, partialWords.Count)];

		// A path shorter than the word gets a random dictionary word of the path's length instead.
		if(generatedWord.letters.Count != generatedWordString.Length){
			var reFix = generatorDictionary.Where(w => w.Length == generatedWord.letters.Count).ToList();
			generatedWordString = reFix[UnityEngine.Random.Range(0, reFix.Count)];
		}

		// A new word is on top only if every cell it covers was empty.
		if(generatedWord.letters.Where(l => l.symbol == string.Empty).Count() == generatedWord.letters.Count)
			topWords.Add(generatedWord);

		// Empty cells receive the letter in the shared gridLetters object, which makes it visible;
		// occupied cells get a fresh Letter held only by this word, so the visible letter stays
		// and this one lies underneath.
		for(int i = 0; i < generatedWordString.Length; i++){
			if (generatedWord.letters [i].symbol == string.Empty)
				generatedWord.letters [i].symbol = generatedWordString.Substring (i, 1);
			else {
				var updated = new Letter (generatedWord.letters [i].x, generatedWord.letters [i].y, generatedWordString.Substring (i, 1));
				generatedWord.letters [i] = updated;
			}
			generatedWord.letters[i].word = generatedWord;
		}
			
		// The first word gets layer -1, since GetBottomWordLayer returns 0 on an empty list; each
		// later word goes one below the lowest.
		generatedWord.layer = GetBottomWordLayer() - 1;

		gridWords.Add(generatedWord);

		return generatedWord;
	}

	/// <summary>
	/// After each growth step the candidates are shuffled and cut to 100, because each step can
	/// multiply their number.
	/// </summary>
	private bool ExpandCoords()
	{
		if(Expand())
		{
			partialWords.Shuffle();
			partialWords = partialWords.Take(100).ToList();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the in-bounds orthogonal neighbours in the order left, right, above, below; a corner
	/// cell yields two.
	/// </summary>
	private List<Letter> GetNeighbors(int x, int y)
	{
		var neighbors = new List<Letter>();

		if(y >= 0 && y < au.game.rows) {
			if(x - 1 >= 0 && x < au.game.columns)
				neighbors.Add(gridLetters[x - 1, y]);
			if(x >= 0 && x + 1 < au.game.columns)
				neighbors.Add(gridLetters[x + 1, y]);
		}
		if(x >= 0 && x < au.game.columns) {
			if(y - 1 >= 0 && y < au.game.rows)
				neighbors.Add(gridLetters[x, y - 1]);
			if(y >= 0 && y + 1 < au.game.rows)
				neighbors.Add(gridLetters[x, y + 1]);
		}

		return neighbors;
	}

	/// <summary>
	/// The neighbour with the smaller x or y is put first, so each path reads left to right or top
	/// to bottom.
	/// </summary>
	private void InitWord(int x, int y)
	{
		partialWords = new List<Word>();
		foreach(var gl in GetNeighbors(x,y))
		{
			var newWord = new Word();
			newWord.letters.Add(gridLetters[x, y]);
			if(gl.x < x || gl.y < y){
				newWord.letters.Insert(0, gl);
				partialWords.Add(newWord);
			} else {
				newWord.letters.Add(gl);
				partialWords.Add(newWord);
			}
		}
	}

	/// <summary>
	/// Extends each path by one unused cell, either before its first letter (left or above) or
	/// after its last (right or below), keeping the reading direction monotone. Paths whose
	/// GetCorners() exceeds au.game.maxCorners are dropped; if none remain, partialWords is left
	/// unchanged and false is returned.
	/// </summary>
	private bool Expand()
	{
		var solutions = new List<Word>();
		foreach(var word in partialWords)
		{
			var first = word.letters.First();
			var last = word.letters.Last();
			foreach(var neighb in GetNeighbors(first.x, first.y)){
				if(!word.letters.Contains(neighb) && neighb.x <= first.x && neighb.y <= first.y){
					var newWord = new Word();
					newWord.letters = new List<Letter>(word.letters);
					newWord.letters.Insert(0, neighb);
					if(newWord.GetCorners() <= au.game.maxCorners)
						solutions.Add(newWord);
				}
			}
			foreach(var neighb in GetNeighbors(last.x, last.y)){
				if(!word.letters.Contains(neighb) && neighb.x >= last.x && neighb.y >= last.y){
					var newWord = new Word();
					newWord.letters = new List<Letter>(word.letters);
					newWord.letters.Add(neighb);
					if(newWord.GetCorners() <= au.game.maxCorners)
						solutions.Add(newWord);
				}
			}
		}

		if(solutions.Count > 0){
			partialWords = solutions;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Layer of the highest word, or 0 when there are none.
	/// </summary>
	private int GetTopWordLayer()
	{
		if(gridWords.Count > 0)
			return gridWords.Select(w => w.layer).Max();
		return 0;
	}

	private int GetBottomWordLayer()
	{
		if(gridWords.Count > 0)
			return gridWords.Select(w => w.layer).Min();
		return 0;
	}

	/// <summary>
	/// Returns null once every cell is filled, which ends the generation loops.
	/// </summary>
	private Letter GetRandomEmptyLetter()
	{
		var emptyLetters = GetEmptyLetters();
		if(emptyLetters.Count > 0)
			return emptyLetters[UnityEngine.Random.Range(0, emptyLetters.Count)];
		return null;
	}

	private List<Letter> GetEmptyLetters()
	{
		var emptyLetters = new List<Letter>();
		foreach(var l in gridLetters)
		{
			if(l.symbol == string.Empty)
				emptyLetters.Add(l);
		}
		return emptyLetters;
	}

	/// <summary>
	/// Returns the letter of the highest-layer word in gridWords that covers (x, y); if words at
	/// layers -1 and -3 cover it, the -1 letter wins. With no covering word the new empty Letter
	/// marks the cell for regeneration.
	/// </summary>
	private Letter GetGridLetter(int x, int y)
	{
		var letter = new Letter(x, y, string.Empty);
		int bestLayer = -99999999;

		foreach(var word in gridWords){
			foreach(var wordLetter in word.letters){
				if(wordLetter.x == x && wordLetter.y == y){
					if(word.layer > bestLayer){
						letter = wordLetter;
						bestLayer = word.layer;
					}
				}
			}
		}

		return letter;
	}



	/// <summary>
	/// Handles a valid word that does not exactly match a top word. If every selected cell shows a
	/// letter of one word, and the selection is a strict prefix or suffix whose remainder is also
	/// acceptable, that word is split: for "sunflower" with "sun" selected and "flower" acceptable,
	/// the old word keeps the "flower" cells and a new word holding the "sun" cells is popped.
	/// </summary>
	private void PopRogueWord(List<Letter> lettersToPop)
	{
		var wholeWord = true;
		Word lastWord = null;
		foreach(var let in lettersToPop){
			if(lastWord != null && lastWord != gridLetters[let.x, let.y].word){
				wholeWord = false;
				break;
			}
			lastWord = gridLetters[let.x, let.y].word;
		}

		var wordToPop = string.Join(string.Empty, lettersToPop.Select(let => let.symbol).ToArray());
		Debug.Log(wordToPop);
		if(wholeWord){
			if(lastWord.ToString().Length > wordToPop.Length){
				if(lastWord.ToString().StartsWith(wordToPop) || lastWord.ToString().EndsWith(wordToPop)){
					if(acceptableDictionary.Contains(lastWord.ToString().Replace(wordToPop, string.Empty))){
						Debug.Log("összetett szó!");
						var oldWord = lastWord;

						var secondWord = new Word();
						secondWord.letters = new List<Letter>(oldWord.letters);

						oldWord.letters = oldWord.letters.Where(let => lettersToPop.Find(lp => lp.x == let.x && lp.y == let.y) == null).ToList();
						Debug.Log("megmarado: " + oldWord.ToString());

						secondWord.letters = secondWord.letters.Where(let => (lettersToPop.Find(lp => lp.x == let.x && lp.y == let.y) != null)).ToList();
						Debug.Log("pukkano: " + secondWord.ToString());

						gridWords.Add(secondWord);
						// The visible letters of the split-off cells are recomputed before PopWord
						// removes the new word.
						foreach(var let in secondWord.letters){
							var l = GetGridLetter(let.x, let.y);
							gridLetters[let.x, let.y] = l;
						}
							
						PopWord(secondWord);
					} else {
						PopWord(lastWord);
					}
				} else {
					PopWord(lastWord);
				}
			} else {
				PopWord(lastWord);
			}
		} else {
			// Letters from several words are replaced by a different acceptable word of the same
			// length instead of being popped.
			var replacements = acceptableDictionary.Where(w => w.Length == lettersToPop.Count && w != wordToPop).ToList();
			var newWord = replacements[UnityEngine.Random.Range(0, replacements.Count)];

			Debug.Log("rogue replacement: " + newWord);

			var replacementWord = new Word();
			// The replacement takes the highest layer among the selected letters' words; words at
			// or above it move up one, so it sits just below them and above every lower word.
			replacementWord.layer = lettersToPop.Select(l => l.word.layer).Max();
			replacementWord.letters = new List<Letter>();

			for(int i = 0; i < lettersToPop.Count; i++){
				var letter = new Letter(lettersToPop[i].x, lettersToPop[i].y, newWord.Substring(i, 1), replacementWord);
				replacementWord.letters.Add(letter);
			}
				
			foreach(var inc in gridWords){
				if(inc.layer >= replacementWord.layer)
					inc.layer++;
			}

			gridWords.Add(replacementWord);
			Debug.Log("word: " + replacementWord.ToString().ToUpper() + " " + replacementWord.layer);

			foreach(var le in lettersToPop)
				gridLetters[le.x, le.y] = GetGridLetter(le.x, le.y);
			// A top word whose cells the replacement now covers is no longer on top.
			topWords.RemoveAll(w => !w.letters.TrueForAll(l => gridLetters[l.x, l.y] == l));

			// No words are removed here, so the grid is not regenerated; the animation's
			// RefreshGrid shows the new letters.
			PopTiles(lettersToPop, string.Join(string.Empty, replacementWord.letters.Select(let => let.symbol).ToArray()), true, true);
		}
	}

	/// <summary>
	/// While paused the submission is ignored and the selection is left as it is.
	/// </summary>
	private void OnLettersSelected(List<Tile> tiles)
	{
		if (au.game.isPaused)
			return;
		
		// The word is read from the visible symbols in selection order, so dragging a word
		// backwards spells it reversed.
		var selectedWord = string.Join(string.Empty, tiles.Select(sq => gridLetters[sq.x, sq.y].symbol).ToArray());

		// A too-short selection only restores the tiles' look; nothing is published.
		if(tiles.Count < au.game.minWordLength) {
			Debug.Log("túl rövid, vagy lejárt az idő: " + selectedWord);
			var popTiles = tiles.Select(sq => gridLetters[sq.x, sq.y]).ToList();
			PopTiles(popTiles, selectedWord, false, true);
			return;
		}

		if(!acceptableDictionary.Contains(selectedWord))
		{
			Debug.Log("nincs ilyen szó: " + selectedWord);
			var popTiles = tiles.Select(sq => gridLetters[sq.x, sq.y]).ToList();
			PopTiles(popTiles, selectedWord, true, false);

			au.bus.Publish(new WordSubmitted() {
				word = selectedWord,
				isValid = false
			});				
		} else {
			au.bus.Publish(new WordSubmitted() {
				word = selectedWord,
				isValid = true
			});

			// Top-word letters are the same objects stored in gridLetters, so reference equality
			// checks position, order and visibility at once. If topWords is empty the loop never
			// runs, isWord stays true, and neither branch below runs.
			var isWord = true;
			foreach(var w in topWords){
				isWord = true;
				if(w.letters.Count == tiles.Count){
					for(int i = 0; i < tiles.Count; i++){
						if(gridLetters[tiles[i].x, tiles[i].y] != w.letters[i]){
							isWord = false;
							break;
						}
					}
				} else {
					isWord = false;
				}
					
				if(isWord){
					Debug.Log("WORD found: " + selectedWord);
					PopWord(w);
					break;
				}
			}
				
			if(!isWord){
				var popTiles = tiles.Select(sq => gridLetters[sq.x, sq.y]).ToList();
				PopRogueWord(popTiles);
				Debug.Log("ROGUE found: " + selectedWord);
			}
		}	
	}

	/// <summary>
	/// Removes the word, recomputes each of its cells from the remaining words, and promotes to
	/// topWords any uncovered word whose letters are now all visible.
	/// </summary>
	private void PopWord(Word word)
	{
		if(topWords.Contains(word))
			topWords.Remove(word);
		gridWords.Remove(word);
		foreach(var letter in word.letters){
			var updatedLetter = GetGridLetter(letter.x, letter.y);
			gridLetters[letter.x, letter.y] = updatedLetter;
			if(updatedLetter.word != null){
				var uw = updatedLetter.word;
				if(uw.letters.TrueForAll(l => gridLetters[l.x, l.y] == l) && !topWords.Contains(uw))
					topWords.Add(uw);
			}
		}
	
		Letter emptyLetter;
		// Cells no longer covered by any word are refilled before the animation, so its
		// RefreshGrid shows the new letters.
		while((emptyLetter = GetRandomEmptyLetter()) != null){
			GenerateWord(emptyLetter.x, emptyLetter.y);
		}

		PopTiles(word.letters, word.ToString());
	}
		
	private void RefreshGrid()
	{
		int i = 0;
		var columns = gridLetters.GetLength(0);
		var rows = gridLetters.GetLength(1);
		for(int r = 0; r < rows; ++r) {
			for (int c = 0; c < columns; ++c) {
				// Tiles are created row by row, so entity i is at column i % columns and row i /
				// columns. gridLetters is indexed [column, row], so the walk visits cells in
				// creation order.
				entities[i].GetComponent<Tile>().letterText.text = gridLetters[c, r].symbol.ToUpper();
				++i;
			}
		}
	}

	/// <summary>
	/// Animates the tiles in tilesSelected. A short selection is restored at once; otherwise the
	/// timer is paused, tiles are disabled and pressed, and after 0.6 s they either shake and
	/// re-enable (invalid) or bounce, shake the camera, refresh the grid and pass the turn (valid).
	/// </summary>
	private void PopTiles(List<Letter> letters, string word, bool isLongEnough = true, bool isValid = true){
		// This is the same list, not a copy, so the delayed callback sees tilesSelected as it is
		// then and clears it afterwards.
		var tiles = tilesSelected;

		if(!isLongEnough){
			foreach(var t in tiles){
				t.image.sprite = t.sprite;
				t.image.color = au.game.tileColor;
				t.letterText.color = au.game.tileColorHighlighted;
			}
			tilesSelected.Clear();
			return;
		}

		var camsize = Camera.main.orthographicSize;
		au.bus.Publish(new PauseTimer());
		au.bus.Publish(new DisableTiles());

		foreach(var tile in tiles) {
			tile.image.sprite = tile.spritePressed;
			tile.image.color = au.game.tileColorHighlighted;
			tile.shine.SetActive(false);
			tile.letterText.rectTransform.Translate(0, -8, 0);
			Camera.main.DOOrthoSize(camsize * 0.995f, 0.5f);
		}
		au.sound.PlaySound("tiles_down");

		Observable.Timer(TimeSpan.FromSeconds(0.6f)).Subscribe(_ => {		//delay for serifs pop
			foreach(var tile in tiles) {
				tile.image.sprite = tile.sprite;
				tile.image.color = au.game.tileColor;
				tile.letterText.color = au.game.tileColorHighlighted;
				tile.letterText.rectTransform.Translate(0, 8, 0);
				tile.shine.SetActive(true);
			}

			if(!isValid){
				foreach(var tile in tiles){
					var force = UnityEngine.Random.Range(0.5f, 1f);
					tile.transform.DOPunchRotation (new Vector3(0f, 0f, 30f * force), force, 10, 1);
				}
				au.bus.Publish(new ResumeTimer());
				au.bus.Publish(new EnableTiles());
				au.sound.PlaySound("tiles_wrongword");
			} else {
				foreach(var tile in tiles){
					tile.transform.localScale = new Vector3(1f, 1.1f, 1f);
					tile.transform.DOScale(1f, 0.4f).SetEase(Ease.OutExpo);
					tile.snowBlast.Play();
				}
				// Shake strength grows with selection size, for example 5 + 6 × 0.5 = 8 for six
				// tiles.
				Camera.main.DOShakePosition(0.6f, 5 + tiles.Count * 0.5f, 10, 90, true);
				au.sound.PlaySound("tiles_up");

				RefreshGrid();
				au.bus.Publish(new NextPlayerTurn());
			}
			// The original size is set directly, overriding whatever the zoom tween left.
			Camera.main.orthographicSize = camsize;
			tilesSelected.Clear();
		});
	}

	/// <summary>
	/// Inverts each tile's colours three times, in steps 0.2 s apart, ending on the normal colours
	/// 1 s after the start.
	/// </summary>
	private void HighlightTiles(List<Letter> letters)
	{
		foreach(var letter in letters){
			var tile = entities.Find(ent => ent.GetComponent<Tile>().x == letter.x && ent.GetComponent<Tile>().y == letter.y).GetComponent<Tile>();
			DOTween.Sequence()
				.AppendCallback(() => {
					tile.image.color = au.game.tileColorHighlighted;
					tile.letterText.color = au.game.tileColor;
				}).AppendInterval(0.2f)
				.AppendCallback(() => {
					tile.image.color = au.game.tileColor;
					tile.letterText.color = au.game.tileColorHighlighted;
				}).AppendInterval(0.2f)
				.AppendCallback(() => {
					tile.image.color = au.game.tileColorHighlighted;
					tile.letterText.color = au.game.tileColor;
				}).AppendInterval(0.2f)
				.AppendCallback(() => {
					tile.image.color = au.game.tileColor;
					tile.letterText.color = au.game.tileColorHighlighted;
				}).AppendInterval(0.2f)
				.AppendCallback(() => {
					tile.image.color = au.game.tileColorHighlighted;
					tile.letterText.color = au.game.tileColor;
				}).AppendInterval(0.2f)
				.AppendCallback(() => {
					tile.image.color = au.game.tileColor;
					tile.letterText.color = au.game.tileColorHighlighted;
				});
		}
	}

	/// <summary>
	/// Not shown during the CPU's turn. Each tile jumps 10 units up and bounces back over 0.7 s,
	/// starting 0.05 s after the previous tile.
	/// </summary>
	private void HintTiles(List<Letter> letters)
	{ 
		if (au.game.isCPUTurn)
			return;

		var delay = 0f;
		foreach(var letter in letters){
			var go = entities.Find(ent => ent.GetComponent<Tile>().x == letter.x && ent.GetComponent<Tile>().y == letter.y);
			// Completing running tweens first keeps repeated hints from stacking offsets.
			go.transform.DOKill(true);
			Observable.Timer(TimeSpan.FromSeconds(delay += 0.05f)).Subscribe(_ => {
				go.transform.Translate(Vector3.up * 10);
				go.transform.DOMoveY(-10, 0.7f).SetRelative().SetEase(Ease.OutBounce);
			});
		}
	}

	/// <summary>
	/// An empty selection is ignored; clearing lastTouched makes the next press start a new
	/// selection, while tilesSelected is cleared later by PopTiles.
	/// </summary>
	private void TouchReleased()
	{
		if(tilesSelected.Count != 0){
			OnLettersSelected(tilesSelected);
			lastTouched = null;
			au.bus.Publish(new SelectionEnded());
		}
	}

	/// <summary>
	/// A press on a tile while tiles are disabled and no window is open plays a denial sound.
	/// GetMouseButton is also true on the press frame, so OnTouch runs twice then, and the second
	/// call changes nothing because the tile equals lastTouched.
	/// </summary>
	public override void OnSystemUpdate()
	{
		if(Input.GetMouseButtonDown(0)){
			if(au.game.isTilesDisabled && au.ui.openedWindow == null){
				Vector2 mousePosition2D = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				Collider2D targetObject = Physics2D.OverlapPoint(mousePosition2D);
				if (targetObject != null && targetObject.GetComponent<Tile>() != null)
					au.sound.PlaySound("deny");
			}
			OnTouch();
		}

		if(Input.GetMouseButton(0)){
			OnTouch();
		}

		if(Input.GetMouseButtonUp(0) && !au.game.isTilesDisabled){
			TouchReleased();
		}
	}

	/// <summary>
	/// The first tile starts a selection; later tiles must be unselected orthogonal neighbours of
	/// the last selected tile. Moving back onto the second-to-last tile removes the last one: with
	/// A, B, C selected, touching B drops C. Touching any other selected tile does nothing.
	/// </summary>
	private void OnTouch()
	{
		if (au.game.isTilesDisabled || au.game.isPaused)
			return;

		Vector2 mousePosition2D = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Collider2D targetObject = Physics2D.OverlapPoint(mousePosition2D);
		if (targetObject != null)
		{
			var touched = targetObject.GetComponent<Tile>();
			if (touched != null) {
				if (lastTouched == null) {
					au.bus.Publish(new SelectionStarted());
					AddTileToSelection (touched);
					lastTouched = touched;
				} else if (lastTouched != touched) {
					if(!tilesSelected.Contains(touched)){		//simple selection
						if(GetTileNeighbors(tilesSelected.Last()).Contains(touched))
						{
							AddTileToSelection(touched);
							lastTouched = touched;
						}
					} else {									//drag back to previously selected letter
						if(tilesSelected.Count > 1 && touched == tilesSelected[tilesSelected.Count - 2]){
							RemoveTileFromSelection(tilesSelected.Last());
							lastTouched = touched;
						}
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Selected tiles show inverted colours; the sound pool is refilled only on the first tile of a
	/// selection.
	/// </summary>
	private void AddTileToSelection(Tile touched)
	{
		tilesSelected.Add(touched);
		touched.image.color = au.game.tileColorHighlighted;
		touched.letterText.color = au.game.tileColor;
		if(tilesSelected.Count == 1)
			MasterAudio.RefillSoundGroupPool("tile_highlight");			//helps MA combine aggressive sounds
		au.sound.PlaySound("tile_highlight");
	}

	private void RemoveTileFromSelection(Tile touched)
	{
		if(touched == null)
			return;
		
		tilesSelected.Remove(touched);
		touched.image.sprite = touched.sprite;
		touched.image.color = au.game.tileColor;
		touched.letterText.color = au.game.tileColorHighlighted;
		au.sound.PlaySound("tiles_unhighlight");
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so a tile qualifies when its x differs by one on the same
	/// row, or its y differs by one in the same column.
	/// </summary>
	private List<Tile> GetTileNeighbors(Tile tile)
	{
		var tileEntities = entities.Select(go => go.GetComponent<Tile>()).ToList();
		return tileEntities.Where(sq => (sq.x == tile.x - 1 || sq.x == tile.x + 1) && sq.y == tile.y || (sq.y == tile.y - 1 || sq.y == tile.y + 1) && sq.x == tile.x).ToList();
	}
}
