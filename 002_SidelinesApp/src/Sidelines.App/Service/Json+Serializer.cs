/*
 * Wraps Newtonsoft.Json in try-style extension methods that return false instead of throwing, then
 * builds on them: AreDifferent compares the serialized text of two objects, and Clone makes a copy
 * by serializing and deserializing.
 */
using Newtonsoft.Json;
using System;

namespace Sidelines.App.Service {
   public static class JsonTools {

      public static bool TryToJson<T>(this T obj, out string json) {
         json = null;
         if (obj == null) { return false; }
         try {
            json = JsonConvert.SerializeObject(obj);
            return true;
         } catch {
            return false;
         }
      }

      public static bool TryFromJson<T>(this string json, out T obj) {
         obj = default(T);
         if (json == null) { return false; }
         try {
            obj = JsonConvert.DeserializeObject<T>(json);
            // JSON text such as "null" deserializes to null, so it counts as failure.
            return (obj != null);
         } catch (Exception) {
            return false;
         }
      }

      public static bool AreDifferent<T>(T obj1, T obj2) where T : class, new() {
         if (obj1 == null && obj2 != null) { return true; }
         if (obj1 != null && obj2 == null) { return true; }
         // Both inputs being null also lands here, because TryToJson rejects null, so the pair is
         // reported as different.
         if (!TryToJson<T>(obj1, out var contents1) || !TryToJson<T>(obj2, out var contents2)) {
            return true;
         }
         return !contents1.Equals(contents2);
      }

      public static T Clone<T>(T obj) where T : class { 
         // A null input or any failed step yields null rather than an exception.
         if (!TryToJson<T>(obj, out var json) || !TryFromJson<T>(json, out var clone)) { return null; }
         return clone; 
      }

   }
}
