// SyncLibrary's bindable list of media items (its callers name it
// CalrivioPodLib.Databinding.DataBoundList): a BindingList that also finds items by a predicate.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SyncLibrary.Databinding
{
    public class DataBoundList<T> : BindingList<T>
    {
        public T Find(Predicate<T> match)
        {
            return this.FirstOrDefault(item => match(item));
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return this.Where(item => match(item)).ToList();
        }
    }
}
