using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace Iisu.Data
{
    /// <summary>
    /// Represents 3D floating point vector with standard operators defined on it.
    /// </summary>
    /// <remarks>
    /// This class is a .NET equivalent of the class
    /// <see cref="Iisu.Data.Vector3">Vector3</see> in the the C++ based IISU
    /// framework.  
    /// </remarks>
    [TypeConverter(typeof(Vector3Converter))]
    [XmlType("point3d")]
    [Serializable]
    public struct Vector3 : ICloneable, IComparable
    {
        /// <summary>
        /// The public fields carry the XML attribute names x, y and z used by the point3d element.
        /// </summary>
        [XmlAttribute("x")]
        public float _X;
        [XmlAttribute("y")]
        public float _Y;
        [XmlAttribute("z")]
        public float _Z;

        /// <summary>
        /// Constructs a Vector3 with the specified values
        /// </summary>
        /// <param name="x">X-axis (horizontal) component of the vector</param>
        /// <param name="y">Y-axis (vertical) component of the vector</param>
        /// <param name="z">Z-axis (depth) component of the vector</param>
        public Vector3(float x, float y, float z)
        {
            _X = x;
            _Y = y;
            _Z = z;
        }

        /// <summary>
        /// Constructs a Vector3 from a 3 element float array
        /// </summary>
        /// <param name="elements">Pointer to a float array where the first 3 items will represent the vector</param>
        public Vector3(float[] elements)
        {
            _X = elements[0];
            _Y = elements[1];
            _Z = elements[2];
        }

        /// <summary>
        /// Constructs a copy of the specified Vector3, a copy operator, if you will
        /// </summary>
        /// <param name="vec">The vector3 that we want to copy</param>
        public Vector3(Vector3 vec)
        {
            _X = vec.X;
            _Y = vec.Y;
            _Z = vec.Z;
        }

        /// <summary>
        /// Creates a new <see cref="Vector3"/> from the specified vertex components.
        /// </summary>
        /// <param name="x">The X-component of the vertex.</param>
        /// <param name="y">The Y-component of the vertex.</param>
        /// <param name="z">The Z-component of the vertex.</param>
        /// <returns>The new <see cref="Vector3"/>.</returns>
        public static Vector3 FromXYZ(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Creates a new <see cref="Vector3"/> from a three-element floating-point array.
        /// </summary>
        /// <param name="elements">
        /// A three element floating-point array in the following order: x, y, z
        /// </param>
        /// <returns>The new <see cref="Vector3"/>.</returns>
        public static Vector3 FromXYZ(float[] elements)
        {
            return new Vector3(elements);
        }

        /// <summary>
        /// Makes this vector equal to itself projected onto the specified direction.
        /// </summary>
        /// <param name="direction">
        /// The direction vector to project this vector on to.
        /// </param>
        public void ProjectOnAxis(Vector3 direction)
        {
            // Directions with squared length 1e-10 or less leave the vector unchanged rather than
            // dividing by almost zero.
            if (direction.SquaredNorm() > 1.0e-10)
            {
                // Example: projecting (2,3,0) on (1,0,0) gives dot 2 over squared norm 1, so the
                // result is (2,0,0).
                this = Vector3.Dot(this, direction) / direction.SquaredNorm() * direction;
            }
        }

        /// <summary>
        /// This function assigned x, y, and z to the values passed in
        /// </summary>
        /// <param name="x">X-axis (horizontal) component of the vector</param>
        /// <param name="y">Y-axis (vertical) component of the vector</param>
        /// <param name="z">Z-axis (depth) component of the vector</param>
        public void Set(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// This function assigned x, y, and z to the x, y, and z of the passed in Vector3
        /// </summary>
        public void Set(Vector3 vec)
        {
            X = vec.X;
            Y = vec.Y;
            Z = vec.Z;
        }


        /// <summary>
        /// Generate a copy of this vector.
        /// </summary>
        /// <returns>A copy of this vector.</returns>
        object ICloneable.Clone()
        {
            return new Vector3(this);
        }

        /// <summary>
        /// Generate a copy of this vector.
        /// </summary>
        /// <returns>A copy of this vector.</returns>
        public Vector3 Clone()
        {
            return new Vector3(this);
        }

        /// <summary>
        /// Compares the magnitude of this vector to another object.
        /// </summary>
        /// <param name="obj">The object to compare to</param>
        /// <returns>-1 if the vector has a smaller magnitude than the object, 0 if the same, and 1 if greater.</returns>
        int IComparable.CompareTo(object obj)
        {
            // Any non-Vector3 object, null included, compares as equal (0).
            if (obj is Vector3)
            {
                Vector3 a = (Vector3)obj;
                float ma = GetMagnitude();
                float mb = a.GetMagnitude();
                if (ma < mb)
                    return -1;
                if (ma > mb)
                    return 1;
                return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Compares the magnitude of this vector to another Vector3.
        /// </summary>
        /// <param name="vec">The Vector3 to compare to.</param>
        /// <returns>-1 if the vector has a smaller magnitude than the Vector3, 0 if the same, and 1 if greater.</returns>
        public int CompareTo(Vector3 vec)
        {
            float ma = GetMagnitude();
            float mb = vec.GetMagnitude();
            if (ma < mb)
                return -1;
            if (ma > mb)
                return 1;
            return 0;
        }


        /// <summary>
        /// X-axis (horizontal) component of the vector
        /// </summary>
        [Description("The X axis component of the vector.")]
        public float X
        {
            get { return _X; }

            set { _X = value; }
        }

        /// <summary>
        /// Y-axis (vertical) component of the vector
        /// </summary>
        [Description("The Y axis component of the vector.")]
        public float Y
        {
            get { return _Y; }

            set { _Y = value; }
        }

        /// <summary>
        /// Z-axis (depth) component of the vector
        /// </summary>
        [Description("The Z axis component of the vector.")]
        public float Z
        {
            get { return _Z; }

            set { _Z = value; }
        }

        /// <summary>
        /// Index operator for this vector.
        /// </summary>
        public float this[int index]
        {
            get
            {
                // Only 0 selects X and 1 selects Y; every other index, negative or above 2, reads
                // or writes Z and never throws.
                if (index <= 1)
                {
                    if (index == 0)
                        return X;
                    return Y;
                }
                return Z;
            }
            set
            {
                if (index <= 1)
                {
                    if (index == 0)
                    {
                        X = value;
                        return;
                    }
                    Y = value;
                    return;
                }
                Z = value;
            }
        }

        /// <summary>
        /// Gets the magnitude of the Vector3
        /// </summary>
        public float GetMagnitude()
        {
            // The sum is formed in float before the widening, so very large components can
            // overflow to infinity first.
            return (float)Math.Sqrt((double)(_X * _X + _Y * _Y + _Z * _Z));
        }

        /// <summary>
        /// Gets the magnitude of the Vector3-squared
        /// </summary>
        public float GetMagnitudeSquared()
        {
            return _X * _X + _Y * _Y + _Z * _Z;
        }

        /// <summary>
        /// Returns a new vector containing the absolute value of the specified vector, component by component.
        /// </summary>
        /// <param name="v">The input vector.</param>
        /// <returns>The absolute value of the input vector.</returns>
        public static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        }

        /// <summary>
        /// Gets a unit vector for this vector
        /// </summary>
        /// <returns>A new vector - the unit vector.</returns>
        public Vector3 GetUnit()
        {
            Vector3 result = new Vector3(this);
            result.Normalize();
            return result;
        }


        /// <summary>
        /// Normalizes the vector.
        /// </summary>
        /// <returns>The length of the vector.</returns>
        public float Normalize()
        {
            float mag = GetMagnitude();
            // Only an exact zero length throws; tiny nonzero lengths are scaled and can give huge
            // or infinite components.
            if (mag == 0)
            {
                throw new DivideByZeroException("Can not normalize a vector when it's magnitude is zero.");
            }
            float oneOverMag = 1.0f / mag;
            X *= oneOverMag;
            Y *= oneOverMag;
            Z *= oneOverMag;
            return mag;
        }

        /// <summary>
        /// Returns the squared length (squared magnitude) of this vector.
        /// </summary>
        /// <returns>The squared magnitude.</returns>
        public float SquaredNorm()
        {
            return X * X + Y * Y + Z * Z;
        }


        /// <summary>
        /// Casts a Vector3 to a float array
        /// </summary>
        /// <param name="vec">the Vector3 to convert</param>
        /// <returns>A float array with 3 items in the order of X, Y, and Z</returns>
        public static explicit operator float[](Vector3 vec)
        {
            return new float[] { vec.X, vec.Y, vec.Z };
        }

        /// <summary>
        /// Returns the vector as a nicely formatted string
        /// </summary>
        /// <returns>A string (system.string) in the form ( x=10.0000; y=10.0000; z=10.0000 )</returns>
        public override string ToString()
        {
            // InvariantInfo keeps the decimal point a dot, which the converter's parser needs to
            // read the text back.
            return string.Format(NumberFormatInfo.InvariantInfo, "( x={0}; y={1}; z={2} )", X, Y, Z);
        }

        /// <summary>
        /// Checks 2 vectors to see if they are equal
        /// </summary>
        /// <param name="a">The first vector to check for equality</param>
        /// <param name="b">The second vector</param>
        /// <returns>True if they are equal (all components equal in both vectors), false otherwise</returns>
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        /// <summary>
        /// Checks 2 vectors to see if they are not equal
        /// </summary>
        /// <param name="a">The first vector to check</param>
        /// <param name="b">The second vector</param>
        /// <returns>True if any component differs between the two vectors, false otherwise</returns>
        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return a.X != b.X || a.Y != b.Y || a.Z != b.Z;
        }

        /// <summary>
        /// checks a vector against an object for equality
        /// </summary>
        /// <param name="o">The object to check for equality with</param>
        /// <returns>True if the object is a vector and has the same values, else false</returns>
        public override bool Equals(Object o)
        {
            if (o is Vector3)
            {
                Vector3 vec = (Vector3)o;
                return X == vec.X && Y == vec.Y && Z == vec.Z;
            }
            return false;
        }

        /// <summary>
        /// Gets a hashcode for this vector. The elements that make up the hash code are X, Y and the complement of Z XOR'ed together
        /// </summary>
        public override int GetHashCode()
        {
            // Z's hash is complemented so that vectors whose X and Z are swapped, for example
            // (1,2,3) and (3,2,1), get different hashes.
            return X.GetHashCode() ^ Y.GetHashCode() ^ ~Z.GetHashCode();
        }


        /// <summary>
        /// Returns a vector resulting from the multiplication of this vector by the
        /// specified one, component by component.
        /// </summary>
        /// <param name="v">
        /// The vector to multiply this vector with.
        /// </param>
        /// <returns>
        /// A new <see cref="Vector3"/> resulting from the component by component
        /// multiplication of the two vectors.
        /// </returns>
        public Vector3 MultiplyComponentsWith(Vector3 v)
        {
            // Changes this vector in place and also returns the changed copy; callers holding a
            // copy are not affected.
            _X *= v.X;
            _Y *= v.Y;
            _Z *= v.Z;

            return this;
        }

        /// <summary>
        /// Returns the passed in Vector3, unchanged
        /// </summary>
        public static Vector3 operator +(Vector3 vec)
        {
            return Vector3.FromXYZ(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Returns the negative of the passed in vector
        /// </summary>
        /// <param name="vec">the vector to negate</param>
        /// <returns>returns negative of the vector - in the form of a new vector</returns>
        public static Vector3 operator -(Vector3 vec)
        {
            return Vector3.FromXYZ(-vec.X, -vec.Y, -vec.Z);
        }

        /// <summary>
        /// scales a vector and returns it
        /// </summary>
        /// <param name="scale">the amount to scale the vector</param>
        /// <param name="vec">the vector to scale</param>
        /// <returns>the scaled Vector3</returns>
        public static Vector3 operator *(float scale, Vector3 vec)
        {
            return new Vector3((float)vec.X * scale, (float)vec.Y * scale, (float)vec.Z * scale);
        }

        /// <summary>
        /// scales a vector and returns it
        /// </summary>
        /// <param name="vec">the vector to scale</param>
        /// <param name="scale">the amount to scale the vector</param>
        /// <returns>the scaled Vector3</returns>
        public static Vector3 operator *(Vector3 vec, float scale)
        {
            return new Vector3((float)vec.X * scale, (float)vec.Y * scale, (float)vec.Z * scale);
        }

        /// <summary>
        /// scales a vector and returns it
        /// </summary>
        /// <param name="vec">the vector to scale</param>
        /// <param name="divisor">the amount to scale the vector by.</param>
        /// <returns>the scaled Vector3</returns>
        public static Vector3 operator /(Vector3 vec, float divisor)
        {
            if (divisor == 0)
            {
                throw new DivideByZeroException("can not divide a vector by zero");
            }
            // Dividing is done as one reciprocal and three multiplies, so results can differ from
            // true division in the last bit.
            float invScale = 1 / divisor;
            return new Vector3((float)vec.X * invScale, (float)vec.Y * invScale, (float)vec.Z * invScale);
        }

        /// <summary>
        /// adds two vectors and returns the result in a new vector
        /// </summary>
        /// <param name="a">the first vector</param>
        /// <param name="b">the second vector</param>
        /// <returns>a new Vector3 containing the sum of a and b.</returns>
        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// subtracts one vector from another and return the result in a new Vector
        /// </summary>
        /// <param name="a">the vector from which the substraction is performed</param>
        /// <param name="b">the vector to substract from the other vector</param>
        /// <returns>a new Vector3 containg the difference</returns>
        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }


        /// <summary>
        /// Invert this vector.
        /// </summary>
        public void Invert()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        /// <summary>
        /// Vector addition
        /// </summary>
        /// <param name="vec">The vector3 to add.</param>
        public void Add(Vector3 vec)
        {
            X += vec.X;
            Y += vec.Y;
            Z += vec.Z;
        }

        /// <summary>
        /// Vector subtraction
        /// </summary>
        /// <param name="vec">The vector3 to subtract from this one.</param>
        public void Subtract(Vector3 vec)
        {
            X -= vec.X;
            Y -= vec.Y;
            Z -= vec.Z;
        }

        /// <summary>
        /// Scale this vector by the given scale.
        /// </summary>
        /// <param name="scale">The value to multiply this vector by</param>
        public void Multiply(float scale)
        {
            X *= scale;
            Y *= scale;
            Z *= scale;
        }

        /// <summary>
        /// Inversely scales this vector by the given value
        /// </summary>
        /// <param name="divisor">The value to divide this vector by</param>
        public void Divide(float divisor)
        {
            if (divisor == 0)
            {
                throw new DivideByZeroException("can not divide a vector by zero");
            }
            float invScale = 1 / divisor;
            X *= invScale;
            Y *= invScale;
            Z *= invScale;
        }

        /// <summary>
        /// Returns the vector with the smaller magnitude.
        /// </summary>
        /// <param name="a">The first vector to compare.</param>
        /// <param name="b">The other vector to compare.</param>
        /// <returns>The vector with the smaller magnitude.</returns>
        public static Vector3 Min(Vector3 a, Vector3 b)
        {
            // On equal magnitudes Min returns b and Max returns a, so ties always pick different
            // inputs.
            if (a.GetMagnitude() >= b.GetMagnitude())
            {
                return b;
            }
            return a;
        }

        /// <summary>
        /// Returns the vector with the larger magnitude.
        /// </summary>
        /// <param name="a">The first vector to compare.</param>
        /// <param name="b">The other vector to compare.</param>
        /// <returns>The vector with the larger magnitude.</returns>
        public static Vector3 Max(Vector3 a, Vector3 b)
        {
            if (a.GetMagnitude() >= b.GetMagnitude())
            {
                return a;
            }
            return b;
        }

        /// <summary>
        /// Returns a vector where each component of the resulting vector contains
        /// the smaller of the two input vertices.
        /// </summary>
        /// <param name="a">The first vector to compare.</param>
        /// <param name="b">The second vector to compare.</param>
        /// <returns>A vector who's components are the smaller of the two input vector components.</returns>
        public static Vector3 MinXYZ(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

        /// <summary>
        /// Returns a vector where each component of the resulting vector contains
        /// the larger of the two input vertices.
        /// </summary>
        /// <param name="a">The first vector to compare.</param>
        /// <param name="b">The second vector to compare.</param>
        /// <returns>A vector who's components are the larger of the two input vector components.</returns>
        public static Vector3 MaxXYZ(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        /// <summary>
        /// Computes the Euclidean distance between this vector and another vector.
        /// </summary>
        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            float dz = a.Z - b.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Computes the squared Euclidean distance between this vector and another
        /// vector.
        /// </summary>
        public static float DistanceSquared(Vector3 a, Vector3 b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            float dz = a.Z - b.Z;
            return (float)(dx * dx + dy * dy + dz * dz);
        }


        /// <summary>
        /// Performs the dot product of two vectors
        /// </summary>
        /// <param name="a">the first vector</param>
        /// <param name="b">the second vector</param>
        /// <returns>a floating point value computed by performing the dot product operation on the specified vectors','x', 'y', and 'z' components</returns>
        public static float Dot(Vector3 a, Vector3 b)
        {
            return Vector3.DotProduct(a, b);
        }

        /// <summary>
        /// Performs the dot product of two vectors
        /// </summary>
        /// <param name="a">the first vector</param>
        /// <param name="b">the second vector</param>
        /// <returns>a floating point value computed by performing the dot product operation on the specified vectors','x', 'y', and 'z' components</returns>
        public static float DotProduct(Vector3 a, Vector3 b)
        {
            float ax = a.X;
            float ay = a.Y;
            float az = a.Z;

            float bx = b.X;
            float by = b.Y;
            float bz = b.Z;

            return ax * bx + ay * by + az * bz;
        }

        /// <summary>
        /// Performs the cross product of two vectors
        /// </summary>
        /// <param name="a">the first vector</param>
        /// <param name="b">the second vector</param>
        /// <returns>a vector whose x,y and z components are computed by performing the cross product operation on the specified vectors' 'x', 'y', and 'z' components</returns>
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return Vector3.CrossProduct(a, b);
        }

        /// <summary>
        /// Performs the cross product of two vectors
        /// </summary>
        /// <param name="a">the first vector</param>
        /// <param name="b">the second vector</param>
        /// <returns>a vector whose x,y and z components are computed by performing the cross product operation on the specified vectors' 'x', 'y', and 'z' components</returns>
        public static Vector3 CrossProduct(Vector3 a, Vector3 b)
        {
            float ax = a.X;
            float ay = a.Y;
            float az = a.Z;

            float bx = b.X;
            float by = b.Y;
            float bz = b.Z;

            return FromXYZ(ay * bz - az * by, az * bx - ax * bz, ax * by - ay * bx);
        }

        /// <summary>
        /// Sets up a new orthonormal basis from the specified vector.
        /// </summary>
        /// <param name="rkU">
        /// The resulting U axis
        /// </param>
        /// <param name="rkV">
        /// The resulting V axis
        /// </param>
        /// <param name="rkW">
        /// The input vector
        /// </param>
        public static void GenerateOrthonormalBasis(out Vector3 rkU, out Vector3 rkV, Vector3 rkW)
        {
            // rkU must be assigned before its components are set because it is an out parameter.
            rkU = new Vector3();

            // rkW is a by-value copy, so normalizing it does not change the caller's vector; a
            // zero vector throws here.
            rkW.Normalize();

            // try to align one axis to the bone direction
            if (Math.Abs(rkW.X) >= Math.Abs(rkW.Y) && Math.Abs(rkW.X) >= Math.Abs(rkW.Z))
            {
                // W is the largest in the X comp so have this be up and orient from there.
                rkU.X = -rkW.Y;
                rkU.Y = rkW.X;
                rkU.Z = 0.0f;
            }
            else
            {
                // orient V down and outward from this (up most in Y, down in Z)
                rkU.X = 0.0f;
                rkU.Y = rkW.Z;
                rkU.Z = -rkW.Y;
            }

            rkU.Normalize();
            // W and U are unit and perpendicular, so their cross product V is also unit length and
            // the three form a basis.
            rkV = Cross(rkW, rkU);
        }

        /// <summary>
        /// Determines the orientation of three vertices, having designated the second as pivot.
        /// Return value is 1 when the magnitude of the cross product is positive, 0 otherwise.
        ///</summary>
        public static int Orientation(Vector3 a, Vector3 b, Vector3 c)
        {
            // The magnitude is never negative, so this returns only 1 or 0 and the -1 branch is
            // never reached.
            float result = CrossProduct(b - a, b - c).GetMagnitude();

            // compute cross product a->b X c->b
            if (result > 0.0f)
            {
                return 1; // clockwise
            }
            else if (result < 0.0f)
            {
                return -1; // counter clockwise
            }
            else if (result == 0.0f)
            {
                return 0;  // collinear
            }

            return 0;
        }


        /// <summary>
        /// Casts a Vector3 to a float array
        /// </summary>
        /// <returns>A float array with 3 items in the order of X, Y, and Z</returns>
        public float[] ToArray()
        {
            return new float[] { _X, _Y, _Z };
        }



        /// <summary>
        /// Represents the zero vector
        /// </summary>
        static public readonly Vector3 Zero = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Represents the unit vectors
        /// </summary>
        static public readonly Vector3 One = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Represents the origin of 3d space.
        /// </summary>
        static public readonly Vector3 Origin = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Represents a vector of <b>1</b> along the X axis.
        /// </summary>
        static public readonly Vector3 XAxis = new Vector3(1.0f, 0.0f, 0.0f);
        /// <summary>
        /// Represents a vector of <b>1</b> along the Y axis.
        /// </summary>
        static public readonly Vector3 YAxis = new Vector3(0.0f, 1.0f, 0.0f);
        /// <summary>
        /// Represents a vector of <b>1</b> along the Z axis.
        /// </summary>
        static public readonly Vector3 ZAxis = new Vector3(0.0f, 0.0f, 1.0f);

    }

    /// <exclude/>
    class Vector3Converter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }


        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // A string with a parenthesis is taken to be ToString output such as ( x=1; y=2;
                // z=3 ); the value is read after each equals sign.
                if (((string)value).Contains("("))
                {
                    // this looks like the gui grid
                    string newV = ((string)value).TrimStart("( ".ToCharArray()).TrimEnd(" )".ToCharArray());
                    string[] v = newV.Split(';');
                    float x = float.Parse(v[0].Split('=')[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    float y = float.Parse(v[1].Split('=')[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    float z = float.Parse(v[2].Split('=')[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    return new Vector3(x, y, z);
                }
                else
                {
                    // Otherwise the text must be three invariant-culture numbers separated by
                    // semicolons, for example 1;2;3; fewer parts throw IndexOutOfRangeException.
                    string[] v = ((string)value).Split(';');
                    return new Vector3(float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(v[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
         object value, Type destinationType)
        {
            if (destinationType == typeof(Vector3) && value.GetType() == typeof(Vector3))
            {
                return (Vector3)value;
            }
            else if (destinationType == typeof(string))
            {
                // Any value that is not a Vector3 makes this cast throw InvalidCastException.
                return ((Vector3)value).ToString();
            }
            else if (destinationType == typeof(Vector3) && value.GetType() == typeof(string))
            {
                return ConvertFrom(context, culture, value);
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

    }
}
