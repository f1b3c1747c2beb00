using System;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// A separator for <see cref="Path{TSeparator}"/>.
    /// </summary>
    public interface IPathSeparator
    {
        /// <summary>Gets the separator character.</summary>
        char Character { get; }
    }

    /// <summary>
    /// The backslash separator of registry and configuration key paths.
    /// </summary>
    public struct BackSlash : IPathSeparator
    {
        /// <inheritdoc />
        public char Character => '\\';
    }

    /// <summary>
    /// A path made of segments joined by the separator <typeparamref name="TSeparator"/>, whatever the platform.
    /// </summary>
    /// <typeparam name="TSeparator">The separator.</typeparam>
    public struct Path<TSeparator> where TSeparator : struct, IPathSeparator
    {
        private static readonly char _Separator = default(TSeparator).Character;
        private readonly string _Value;

        /// <summary>
        /// Initializes a new instance from its text.
        /// </summary>
        /// <param name="path">The path text.</param>
        public Path(string path)
        {
            _Value = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>
        /// Returns the path without separators at its end.
        /// </summary>
        /// <returns>The trimmed path.</returns>
        public Path<TSeparator> TrimEnd()
        {
            return new Path<TSeparator>((_Value ?? string.Empty).TrimEnd(_Separator));
        }

        /// <summary>
        /// Gets the non-empty segments of the path, in order.
        /// </summary>
        /// <param name="path">The path.</param>
        public static explicit operator string[](Path<TSeparator> path)
        {
            return (path._Value ?? string.Empty).Split(new[] { _Separator }, StringSplitOptions.RemoveEmptyEntries).ToArray();
        }

        /// <summary>
        /// Gets the text of the path.
        /// </summary>
        /// <param name="path">The path.</param>
        public static explicit operator string(Path<TSeparator> path)
        {
            return path._Value ?? string.Empty;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return _Value ?? string.Empty;
        }
    }
}
