/*
 * Extends Stack<T> so a binding can watch its Count: Push and Pop hide the base methods and raise
 * PropertyChanged for Count after each change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace pelneza.Models
{
    public class StackNotifyCollection<T> : Stack<T>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Since these hide rather than override, calls made through a Stack&lt;T&gt;-typed
        /// reference raise nothing.
        /// </summary>
        public void Push(T Item)
        {
            base.Push(Item);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }
        public T Pop()
        {
            var result = base.Pop();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            return result;
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
