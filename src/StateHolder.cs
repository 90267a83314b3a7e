/*
 * Keeps records in a list and in a dictionary keyed by their BaseIdClass id; add and delete update
 * both together.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class StateHolder<T> {
	public List<T> list;
	public Dictionary<int, T> dict;

	public StateHolder(List<T> initList) {
		list = initList;
		fillDict();
	}

	public void fillDict() {
		dict = new Dictionary<int, T>();
		foreach (T value in list) {
			// T must derive from BaseIdClass; when two records share an id, dict keeps the last
			// one.
			dict[(value as BaseIdClass).id] = value;
		}
	}

	public void add(T newItem) {
		list.Add(newItem);
		int newKey = (newItem as BaseIdClass).id;

		// если id не установлен, назначаем новый
		if (newKey == 0) { 
			newKey = getNewId(); 
		}
		(newItem as BaseIdClass).id = newKey;
		dict[newKey] = newItem;
	}

	// находим максимально используемый id и возвращаем на 1 больше
	public int getNewId() {
		if (dict == null || dict.Keys.Count == 0) {
			return 1;
		}
		// Keys 3 and 7 give 8; gaps left by deletions are never reused.
		return dict.Keys.Max() + 1;
	}

	public void deleteById(int itemId) {
		T item;
		if (dict.TryGetValue(itemId, out item)) {
			dict.Remove(itemId);
			// A missing id does nothing; list.Remove drops the first matching entry.
			list.Remove(item);
		}
	}

	public void delete(T deleteItem) {
		deleteById((deleteItem as BaseIdClass).id);
	}
}
