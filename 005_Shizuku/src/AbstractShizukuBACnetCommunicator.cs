/*
 * Wraps one BACnet/IP client that subclasses use to read and write the present value of analog and
 * binary input or output objects on devices looked up by ID. The constructor creates and starts
 * the client, so requests can be sent as soon as an instance exists. BacnetAddressList must be
 * filled first, because every request looks up the device address by key. Each request method
 * converts the nested object IDs through convertType, sends the request, and reports success as a
 * bool, with any values returned through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO.BACnet;

namespace Shizuku
{
    public abstract class AbstractShizukuBACnetCommunicator
    {
        /// <summary>
        /// The numeric values match the cases in convertType's switch; a new member needs a new
        /// case there, or it is sent as analog input.
        /// </summary>
        protected enum bacnetObjectType
        {
            analogInput = 0,
            analogOutput = 1,
            binaryInput =2 ,
            binaryOutput = 3,
        }
        protected class bacnetObjectID
        {
            public bacnetObjectType type { get; private set; }
            public uint instance { get; private set; }

            public bacnetObjectID ( bacnetObjectType type,uint instance)
            {
                this.type = type;
                this.instance = instance;
            }
        }
        //BACnetクライアント
        private BacnetClient client;

        //BACnetアドレスリスト
        public Dictionary<uint, BacnetAddress> BacnetAddressList { get; set; }

        /// <summary>
        /// Both methods receive the current time from the caller; the base class never calls them
        /// itself.
        /// </summary>
        public abstract void Communicate(DateTime dtNow);
        public abstract void EndCommunication(DateTime dtNow);

       

        //コンストラクタ
        public AbstractShizukuBACnetCommunicator()
        {

            //ポートを指定して，新規BACnetクライアントを作成する
            client = new BacnetClient(new BacnetIpUdpProtocolTransport(0xBAC0, false, false, 1472, ""), 1000, 3);
            // 0xBAC0 above is 47808, the standard BACnet/IP UDP port. Priority 7 is only a
            // starting value, because writePropertyRequest overwrites it on this shared client for
            // every write.
            client.WritePriority = 7;

            //BACnet通信を開始する
            client.Start();


        }


        protected bool readPropertyMultipleRequest(uint deviceID,bacnetObjectID[] objectIDs,out object[] presentValues)
        {
            // The array is allocated before the request, so if it fails the caller still gets an
            // array of nulls with the same length as objectIDs.
            presentValues = new object[objectIDs.Length];

            //取得したいプロパティを列挙型で指定する
            BacnetPropertyReference[] properties = new BacnetPropertyReference[]
            {
                new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE,uint.MaxValue)
            };

            // The library fills this with one entry per read specification, and the copy loop
            // below reads those entries by the same index as objectIDs.
            IList<BacnetReadAccessResult> result;

            //読み出し対象をリストへ格納する
            List<BacnetReadAccessSpecification> readAccess = new List<BacnetReadAccessSpecification>();
            // Builds one specification per object, each asking only for the present value;
            // uint.MaxValue as the array index asks for the whole property rather than a single
            // element.
            for (int i = 0; i < objectIDs.Length; i++)
                readAccess.Add(new BacnetReadAccessSpecification(new BacnetObjectId(convertType(objectIDs[i].type), objectIDs[i].instance), properties));

            

            //プロパティを読み出す
            if (client.ReadPropertyMultipleRequest(BacnetAddressList[deviceID], readAccess.ToArray(), out result))
            {
                //現在値を出力引数へ格納する
                for (int i = 0; i < presentValues.Length; i++)
                    presentValues[i] = result[i].values[0].value[0].Value;

                return true;
            }
            //読み出し失敗
            else return false;

            
        }


        protected bool readPropertyRequest(uint deviceID ,bacnetObjectID objectID,out object presentValue)
        {
            // Null is kept when the read fails; on success only the first returned value is used.
            presentValue = null;

            //read対象のオブジェクトを作る
            var device = new BacnetObjectId(convertType(objectID.type), objectID.instance);

            //出力値格納用リスト
            IList<BacnetValue> presentValueVariable;

            //取得したいプロパティを列挙型で指定する
            //ここでは現在値を指定する
            var properties = BacnetPropertyIds.PROP_PRESENT_VALUE;

            //プロパティを読み出す
            if (client.ReadPropertyRequest(BacnetAddressList[deviceID], device, properties, out presentValueVariable))
            {
                //現在値を出力引数へ格納する
                presentValue = presentValueVariable[0].Value;

                return true;
            }
            //読み出し失敗
            else return false;

            

        }

        /// <summary>
        /// writePriority replaces the client's priority and stays set for later writes. An unknown
        /// deviceID throws KeyNotFoundException from the dictionary lookup instead of returning
        /// false.
        /// </summary>
        protected bool writePropertyRequest(uint deviceID , bacnetObjectID objectID,object value,uint writePriority)
        {
            //書き込み優先度を設定する
            client.WritePriority = writePriority;

            //書き込み対象オブジェクトを作成する
            var device = new BacnetObjectId(convertType(objectID.type), objectID.instance);
            
            //変更する際のプロパティ（現在値）を指定する
            var properties = BacnetPropertyIds.PROP_PRESENT_VALUE;

            //値を格納する
            var value2Write = new BacnetValue[] { new BacnetValue(value) };

            //書き込みを実行する
            return client.WritePropertyRequest(BacnetAddressList[deviceID], device, properties, value2Write);
        }

        private BacnetObjectTypes convertType(bacnetObjectType type)
        {
            switch(type)
            {
                case bacnetObjectType.analogInput:
                    return BacnetObjectTypes.OBJECT_ANALOG_INPUT;

                case bacnetObjectType.analogOutput:
                    return BacnetObjectTypes.OBJECT_ANALOG_OUTPUT;

                case bacnetObjectType.binaryInput:
                    return BacnetObjectTypes.OBJECT_BINARY_INPUT;

                case bacnetObjectType.binaryOutput:
                    return BacnetObjectTypes.OBJECT_BINARY_OUTPUT;

                // Any value outside the four members, such as a cast integer 7, falls back to
                // analog input.
                default:
                    return BacnetObjectTypes.OBJECT_ANALOG_INPUT;
            }
        }
    }
}
