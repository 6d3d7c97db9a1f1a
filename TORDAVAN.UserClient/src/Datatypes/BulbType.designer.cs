namespace TORDAVAN.UserClient.Datatypes
{
    using VELNENEX.Core;

	public partial class BulbType: ApplicationEnum
	{
		public const string _ClassIDString = "064494ab-bb10-4878-97aa-43507517f36f";

		new public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("064494ab-bb10-4878-97aa-43507517f36f");
        public static readonly ObjectID Custom = new ObjectID("5f75de67-05e4-4123-8911-d67c8a0ffe5c");
        public static readonly ObjectID LED = new ObjectID("17fa1b8b-0d12-4ff1-a3d8-d2c0202a4228");
        public static readonly ObjectID _168 = new ObjectID("e64790b8-7b7c-48ba-b5b2-e40c0cf4268d");
        public static readonly ObjectID _194 = new ObjectID("5fa03c85-e4ea-497b-987d-f47010f69f43");
        public static readonly ObjectID _3157 = new ObjectID("598e62a2-38f2-447b-8840-626b7462238c");
        public static readonly ObjectID _3457 = new ObjectID("1a1682e5-2998-49c6-80be-d3cc21a0a61f");
        public static readonly ObjectID _4157 = new ObjectID("8b5471de-6ab3-4eb3-971f-b077e27e61f5");
        public static readonly ObjectID _7442 = new ObjectID("8bfa1d27-6b7d-40b4-a5e2-2a9a671840a1");
        public static readonly ObjectID _7444NA = new ObjectID("cb41b5c8-ad1f-403e-b4d1-58721abd49e1");
        public static readonly ObjectID C21W = new ObjectID("d9274ca7-06e8-40e6-a6a1-b06cf04ae2fc");
        public static readonly ObjectID C5W = new ObjectID("6f2789f6-ca0a-4285-966b-3f868e4b7e78");
        public static readonly ObjectID D1S = new ObjectID("2c49f992-eed6-4152-abaa-0767954c401f");
        public static readonly ObjectID D2S = new ObjectID("302d0ce9-2db0-4059-b2f3-8e7fc884d304");
        public static readonly ObjectID D3S = new ObjectID("d8f0f880-3ea9-472e-b202-f2c5a471657f");
        public static readonly ObjectID D5S = new ObjectID("297d19fd-280e-419a-b52a-8444a62f7ea3");
        public static readonly ObjectID D8S = new ObjectID("0c0a19dd-221b-4b24-bb9b-73b384a76ac1");
        public static readonly ObjectID E14 = new ObjectID("03db9f77-66b7-4c30-adb6-dd909cc2556b");
        public static readonly ObjectID E26 = new ObjectID("3a517509-00cb-4453-9143-7d6f97dd11d5");
        public static readonly ObjectID E27 = new ObjectID("81342583-7ba9-4218-8ade-05c41d3fa80b");
        public static readonly ObjectID E39 = new ObjectID("fc33c65d-774f-4bf4-bfab-bfde2b034b0e");
        public static readonly ObjectID E40 = new ObjectID("6f448fd3-91de-4431-aa46-cb1378018bc7");
        public static readonly ObjectID G6_35 = new ObjectID("df9bffbf-b563-41b8-b677-447031adee9f");
        public static readonly ObjectID G8_5 = new ObjectID("75c34132-859d-4247-92e1-dc818f9631c3");
        public static readonly ObjectID G9_5 = new ObjectID("22fd6b99-9d15-4de3-af55-600142d424ba");
        public static readonly ObjectID G12 = new ObjectID("5aa4c5eb-e800-40f7-afe2-c47186f9e5e3");
        public static readonly ObjectID G13 = new ObjectID("abd69c6d-afe2-4c23-93c1-e41013c9288d");
        public static readonly ObjectID H1 = new ObjectID("b0721489-7351-4d2b-9b9d-10ae553ea781");
        public static readonly ObjectID H3 = new ObjectID("847dba4a-9810-4598-86ee-d947db5b3e5d");
        public static readonly ObjectID H4 = new ObjectID("a7d7cc3d-6c44-49b9-ab2d-8c179804c2e7");
        public static readonly ObjectID H6W = new ObjectID("f455c022-28af-4377-ab27-7b68c93f07e3");
        public static readonly ObjectID H7 = new ObjectID("9ca2f1d0-aeff-4adc-903f-3e5f83b1fc4e");
        public static readonly ObjectID H8 = new ObjectID("61e86647-0ffa-49f2-98a3-56619d833200");
        public static readonly ObjectID H9 = new ObjectID("98f47e2e-e996-480d-9d19-738c217ff8f2");
        public static readonly ObjectID H11 = new ObjectID("9cc62f8a-a81c-421f-817b-fdb19a5391ae");
        public static readonly ObjectID H15 = new ObjectID("0e960f0e-abca-4912-9e13-305e02f37e0d");
        public static readonly ObjectID H16 = new ObjectID("26df17b8-1ce0-4f52-8d39-155bfee1d637");
        public static readonly ObjectID H21 = new ObjectID("e452cf33-a6b8-4f98-9e66-181769e2a734");
        public static readonly ObjectID H21W = new ObjectID("872be125-f879-4d89-ab48-65a05d2ac78e");
        public static readonly ObjectID HB2 = new ObjectID("b5359647-fb1b-42bc-8ccb-7f2e50a1d5ed");
        public static readonly ObjectID HB3 = new ObjectID("be887e15-7d5b-4db6-9f05-926c7483fad9");
        public static readonly ObjectID HB3A = new ObjectID("2c01997e-b2c4-4a78-bc91-b373560f3ea3");
        public static readonly ObjectID HB4 = new ObjectID("ab7ae01d-ec94-4451-ab9c-a351f59ecdb1");
        public static readonly ObjectID HB4A = new ObjectID("b3358671-3c1e-4011-9af2-727de7745c24");
        public static readonly ObjectID HIR2 = new ObjectID("9c5edade-8022-4f3e-ac64-9a3ca222470f");
        public static readonly ObjectID HS1 = new ObjectID("1a06b7e7-f03d-435c-b45b-a9331860d31d");
        public static readonly ObjectID P21_4W = new ObjectID("133f889b-5a18-4cc5-9f4b-a1a3a100a322");
        public static readonly ObjectID P21_5W = new ObjectID("6a063865-7b50-4935-beda-02fba23de8b8");
        public static readonly ObjectID P21W = new ObjectID("cc128247-fddc-4109-8a73-7900ef85c232");
        public static readonly ObjectID P27_7W = new ObjectID("5d16eb2b-c2a7-4ef9-bf56-deb3bb0c90e9");
        public static readonly ObjectID P27W = new ObjectID("a7a79290-d826-44a3-8629-b973ab17688e");
        public static readonly ObjectID PR21W = new ObjectID("94b2fd48-2c2a-44c6-b816-c9e121f3743e");
        public static readonly ObjectID PS19W = new ObjectID("50f547fe-ec90-4238-a6f9-201c4b09513d");
        public static readonly ObjectID PSY24W = new ObjectID("d7abe710-96e1-4504-81de-70a62c56abbd");
        public static readonly ObjectID PWY24W = new ObjectID("4a18006f-06a9-473c-9940-f0bad79b2817");
        public static readonly ObjectID PY21W = new ObjectID("7418422f-9fad-4535-91d0-4b60fbf0890c");
        public static readonly ObjectID PY24W = new ObjectID("b5d5ead2-303d-49ef-8837-46205b87d7f5");
        public static readonly ObjectID PY27_7W = new ObjectID("801e1994-6a20-4cc1-9ec8-7fd167b76b7c");
        public static readonly ObjectID PY27W = new ObjectID("b3a145ce-88ac-4f16-be21-328992ec3c47");
        public static readonly ObjectID R10W = new ObjectID("1d8aef9b-8f81-43b1-baf5-15e961da731b");
        public static readonly ObjectID R2 = new ObjectID("4eaf344d-6aff-4032-b0ce-b1237660875f");
        public static readonly ObjectID R5W = new ObjectID("57570944-8ea0-4c2a-9c90-59df35e7ce5d");
        public static readonly ObjectID RRW10W = new ObjectID("ed51ec31-f593-43fe-8af0-05036397f523");
        public static readonly ObjectID RR5W = new ObjectID("1190e2cb-8e63-4a0f-9fbb-cc0e39355b0c");
        public static readonly ObjectID RY10W = new ObjectID("8f58875a-9803-433c-9b95-e7de3f10040a");
        public static readonly ObjectID T4W = new ObjectID("772adef5-f5bb-4f0a-a64f-83f6afe1cfd4");
        public static readonly ObjectID W16W = new ObjectID("4c3f81ac-13b6-47c6-9de8-73035e701288");
        public static readonly ObjectID W21_5W = new ObjectID("078db8c4-1eba-49a1-88eb-5acc12a7d6f2");
        public static readonly ObjectID W21W = new ObjectID("2f38d3f8-2549-4c42-8dde-cdf2d2403e76");
        public static readonly ObjectID W3W = new ObjectID("db155d65-51bc-46b3-bed5-068afe8c9155");
        public static readonly ObjectID W5W = new ObjectID("67d927ec-1b4f-4946-8a2a-f5c3c0ecc4a0");
        public static readonly ObjectID WY16W = new ObjectID("0eeaf45c-bb99-41b0-8d97-f5792f98587b");
        public static readonly ObjectID WY21W = new ObjectID("ea29263b-2030-401c-bc2a-8b1762b23c5f");
        public static readonly ObjectID WY5W = new ObjectID("cec0b0f3-f6ff-4ef0-9cb1-9e71339c95f6");

        /// <summary>
        /// Instance constructor.
        /// </summary>
        public BulbType(IComplexProperty parent) : base(parent)
        {
        }
    }
}
