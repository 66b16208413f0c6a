SELECT ID, Name, Serial, IsEnable FROM Device ORDER BY ID;
