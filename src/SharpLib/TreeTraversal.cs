using System;
using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Предоставляет методы для обоходов дерева
    /// </summary>
    static class TreeTraversal
    {
        /// <summary>
        /// Обход дерева со входом одной в корне. <para> pre-order (от/в)</para>
        /// </summary>
        /// <typeparam name="T">Тип. Например для дерева из IXMLElement тип будет: IXMLElement</typeparam>
        /// <param name="root">Корень</param>
        /// <param name="recursion">Функция, фильтрующая, организующая обход дерева. </param>
        /// <returns></returns>
        public static IEnumerable<T> PreOrder<T>(T root, Func<T, IEnumerable<T>> recursion)
        {
            // Wraps the single root in a one-element array so both overloads share one walk.
            return PreOrder(new T[] { root }, recursion);
        }

        /// <summary>
        /// Обход дерева с множественным входом
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <param name="recursion"></param>
        /// <returns></returns>
        public static IEnumerable<T> PreOrder<T>(IEnumerable<T> input, Func<T, IEnumerable<T>> recursion)
        {
            // Holds one enumerator per open level. Its depth is the current tree depth, so deep
            // trees do not grow the call stack.
            var stack = new Stack<IEnumerator<T>>();
            try
            {
                // Положим в стек первый элемент.
                stack.Push(input.GetEnumerator());

                while (stack.Count > 0)
                {
                    // Example: root A with children B and C, where B has child D, yields A, B, D,
                    // C.
                    if (stack.Peek().MoveNext())
                    {
                        // Получаем элемент с вершины стека. 
                        var current = stack.Peek().Current;
                        // The node is yielded before its children are requested, which gives
                        // pre-order. The recursion function runs only when the caller asks for the
                        // next item.
                        yield return current;

                        // A null result marks a leaf; an empty sequence is pushed and popped
                        // straight away.
                        var children = recursion(current);
                        // Ищем далее потомков выбранного элемента.
                        if (children != null)
                            stack.Push(children.GetEnumerator());
                    }
                    else
                    {
                        // Доходим до конца элементов. Достаем их из вершины стека.
                        stack.Pop().Dispose();
                    }
                }
            }
            finally
            {
                // Runs when the caller stops early, such as a break in foreach, so the remaining
                // enumerators are still disposed.
                while (stack.Count > 0)
                    stack.Pop().Dispose();
            }
        }
    }
}
