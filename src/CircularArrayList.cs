/*
 * Holds at most the given number of items. Add appends until the list is full, then overwrites
 * slots in turn from slot 0.
 */
using System;
using System.Collections.Generic;

public class CircularArrayList<T>
{
    private List<T> _items;
    private int _capacity;
    private int _currentIndex;

    public CircularArrayList(int capacity)
    {
        if (capacity <= 0)
        {
            throw new ArgumentException("Capacity must be greater than zero.");
        }

        _capacity = capacity;
        _items = new List<T>();
        _currentIndex = 0;
    }

    public void Add(T item)
    {
        if (_items.Count < _capacity)
        {
            _items.Add(item);
        }
        else
        {
            _items[_currentIndex] = item;
        }
       
        // With capacity 3, adding a, b, c, d yields [d, b, c]; GetItems returns this slot order,
        // not oldest-first.
        _currentIndex = (_currentIndex + 1) % _capacity;
    }

    public IEnumerable<T> GetItems()
    {
        return _items;
    }

    public int Count
    { 
        get { return _items.Count; }
    }

    public int Capacity {
        get { return _capacity; }
    }
}
