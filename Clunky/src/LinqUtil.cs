/*
 * Extension helpers over IEnumerable that pick the item with the smallest or largest score, either
 * from a float key or from a pairwise comparison, and find the first or last index of a value or
 * of a predicate match, returning -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky {
   public static class LinqUtil {
      public delegate float GetValueDelegate<T>(T a);
      public delegate int GetDiffDelegate<T>(T a,T b);
      public delegate bool IsMatchDelegate<T>(T a);

      /// <summary>
      /// Scans once, keeping the lowest key seen; because the test is strict, ties keep the earlier
      /// item, and an empty list, or one whose keys are all +infinity or NaN, returns default(T).
      /// </summary>
      public static T FindMin<T>(this IEnumerable<T> list,GetValueDelegate<T> valueDelegate) {
         T r=default(T);
         float at=float.PositiveInfinity;
         foreach(T item in list) {
            float dist=valueDelegate(item);
            if(dist<at) {  // Always pick the first closest item
               r=item;
               at=dist;
            }
         }
         return r;
      }
      /// <summary>
      /// Works like the float FindMin but starts from -infinity and keeps the highest key; an empty
      /// list, or keys that are all -infinity or NaN, give default(T).
      /// </summary>
      public static T FindMax<T>(this IEnumerable<T> list,GetValueDelegate<T> valueDelegate) {
         T r=default(T);
         float at=float.NegativeInfinity;
         foreach(T item in list) {
            float dist=valueDelegate(item);
            if(dist>at) {  // Always pick the first closest item
               r=item;
               at=dist;
            }
         }
         return r;
      }
      /// <summary>
      /// Seeds with the first item and replaces it only when diffDelegate(item, current) is
      /// negative, so the delegate acts like a comparer; the first item is compared with itself
      /// once, and the sequence is walked by Count, First and the foreach in turn.
      /// </summary>
      public static T FindMin<T>(this IEnumerable<T> list,GetDiffDelegate<T> diffDelegate) {
         if(list.Count()==0) return default(T);
         T r=list.First();
         foreach(T item in list) {
            if(diffDelegate(item,r)<0) {  // Always pick the first closest item
               r=item;
            }
         }
         return r;
      }
      public static T FindMax<T>(this IEnumerable<T> list,GetDiffDelegate<T> diffDelegate) {
         if(list.Count()==0) return default(T);
         T r=list.First();
         foreach(T item in list) {
            if(diffDelegate(item,r)>0) {  // Always pick the first closest item (since >0 is needed, not >=0)
               r=item;
            }
         }
         return r;
      }

      public static int FirstIndexOf<T>(this IEnumerable<T> list,T value) {
         int at=0;
         foreach(T item in list) {
            if(EqualityComparer<T>.Default.Equals(item, value)) return at;
            at++;
         }
         return -1;
      }

      public static int FirstIndexOf<T>(this IEnumerable<T> list,IsMatchDelegate<T> isMatchDelegate) {
         int at=0;
         foreach(T item in list) {
            if(isMatchDelegate(item)) return at;
            at++;
         }
         return -1;
      }
      /// <summary>
      /// Walks indexes from Count()-1 down to 0, reading each through ElementAt, so the highest
      /// matching index is the one returned.
      /// </summary>
      public static int LastIndexOf<T>(this IEnumerable<T> list,T value) {
         for(int i=list.Count()-1;i>=0;i--) {
            if(EqualityComparer<T>.Default.Equals(list.ElementAt(i), value)) return i;
         }
         return -1;
      }
      public static int LastIndexOf<T>(this IEnumerable<T> list,IsMatchDelegate<T> isMatchDelegate) {
         for(int i=list.Count()-1;i>=0;i--) {
            if(isMatchDelegate(list.ElementAt(i))) return i;
         }
         return -1;
      }
   }
}
