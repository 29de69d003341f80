/*
 * Fixed-size queue over an array, where front is the oldest item and rear is the next write slot.
 * When the buffer is full, Enqueue overwrites the oldest item instead of failing, so the count
 * never exceeds Capacity.
 */
using System;
using UnityEngine;

public class CircularBuffer<T>
{
    private readonly T[] buffer;
    private int front;
    private int rear;
    private int count;
    
    public int Capacity { get; }
    public int Count => count;
    public int FreeSpace => Capacity - count;
    
    public CircularBuffer(int capacity)
    {
        if (capacity <= 0) throw new ArgumentException("Capacity must be greater than 0");
        
        Capacity = capacity;
        buffer = new T[capacity];
        front = 0;
        rear = 0;
        count = 0;
    }
    
    public void Enqueue(T item)
    {
        if (count == Capacity)
        {
            // Example with capacity 3 holding A, B and C: enqueuing D writes over A at index 0,
            // then rear and front both become 1, so Peek now returns B.
            buffer[rear] = item;
            rear = (rear + 1) % Capacity;
            front = (front + 1) % Capacity;
        }
        else
        {
            buffer[rear] = item;
            rear = (rear + 1) % Capacity;
            count++;
        }
    }
    
    public T Dequeue()
    {
        if (count == 0)
        {
            // Dequeue and both Peek methods throw when the buffer is empty instead of returning a
            // default value.
            throw new InvalidOperationException("Buffer is empty");
        }
        
        T item = buffer[front];
        front = (front + 1) % Capacity;
        count--;
        return item;
    }
    
    public T Peek()
    {
        if (IsEmpty())
        {
            throw new InvalidOperationException("Buffer is empty");
        }
        
        return buffer[front];
    }
    
    public T PeekLast()
    {
        if (IsEmpty())
        {
            throw new InvalidOperationException("Buffer is empty");
        }
        
        // Adding Capacity before the modulo keeps the index non-negative when rear is 0; for
        // example, (0 - 1 + 3) % 3 = 2.
        int lastIndex = (rear - 1 + Capacity) % Capacity;
        return buffer[lastIndex];
    }
    
    public bool IsEmpty()
    {
        return count == 0;
    }
    
    public void Display()
    {
        if (IsEmpty())
        {
            Debug.LogWarning("Buffer is empty");
            return;
        }
        
        Debug.Log("Circular Buffer Contents:");
        for (int i = 0; i < count; i++)
        {
            int index = (front + i) % Capacity;
            Debug.Log(buffer[index]);
        }
    }
}
