// Stand-in for the OpenIAB Unity plug-in (OnePF): the purchase and product-details records and the
// small JSON reader. No store is contacted here.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace OnePF
{
    public class Purchase
    {
        public string Sku { get; set; }

        public string OriginalJson { get; set; }

        public string Signature { get; set; }

        public override string ToString()
        {
            return "Purchase {sku: " + Sku + ", originalJson: " + OriginalJson + ", signature: " + Signature + "}";
        }
    }

    public class SkuDetails
    {
        public string Sku { get; set; }

        public string Price { get; set; }

        public string PriceValue { get; set; }

        public string CurrencyCode { get; set; }

        public override string ToString()
        {
            return "SkuDetails {sku: " + Sku + ", price: " + Price + ", priceValue: " + PriceValue + ", currencyCode: " + CurrencyCode + "}";
        }
    }

    public class JSON
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public JSON(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return;
                    }
                    // Keeps only top-level numbers, strings and booleans, and skips nested
                    // objects, arrays and nulls, whereas the plug-in's reader keeps nested values.
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        switch (property.Value.ValueKind)
                        {
                            case JsonValueKind.Number:
                                fields[property.Name] = property.Value.GetDouble();
                                break;
                            case JsonValueKind.String:
                                fields[property.Name] = property.Value.GetString();
                                break;
                            case JsonValueKind.True:
                                fields[property.Name] = true;
                                break;
                            case JsonValueKind.False:
                                fields[property.Name] = false;
                                break;
                        }
                    }
                }
            }
            catch (JsonException)
            {
                fields.Clear();
            }
        }

        public float ToFloat(string key)
        {
            object value;
            if (key == null || !fields.TryGetValue(key, out value))
            {
                return 0f;
            }
            if (value is double)
            {
                return (float)(double)value;
            }
            float parsed;
            string text = value as string;
            if (text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                return parsed;
            }
            return 0f;
        }
    }
}
